namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class LocalConfigDependencySettings
    {
        public string TrayScanAreaConfigurationFile { get; set; } = "TrayScanAreaConfiguration.json";
    }
}
