namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class HealthMonitoringSettings
    {
        public string SplunkUser { get; set; } = "";
        public string SplunkPwd { get; set; } = "";
    }
}
