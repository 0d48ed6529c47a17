namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class ConnectionSettings
    {
        public string SqlLiteConnection { get; set; } = @"Data Source=C:\Gemini\Data\CGS.db";
    }
}
