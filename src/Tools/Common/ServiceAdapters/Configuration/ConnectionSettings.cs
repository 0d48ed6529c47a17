namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class ConnectionSettings
    {
        public string SqlLiteConnection { get; set; } = @"Data Source=C:\Gemini\Data\CGS.db";

        /// <summary>
        /// The legacy AtoMx connection settings file, relative to &lt;smi_local&gt;/Config, whose values
        /// MigrateAtoMxConnectionAdapter moves into AtoMxConnectionSettings.json.
        /// </summary>
        public string LegacyAtoMxConnectionSettingsFile { get; set; } = "AtoMxSettings.json";
    }
}
