namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class HealthMonitoringSettings
    {
        public string SplunkUser { get; set; } = "";
        public string SplunkPwd { get; set; } = "";

        /// <summary>
        /// The Splunk forwarder's control script; telemetry opt-in and opt-out run it with
        /// SplunkOptInArgs / SplunkOptOutArgs followed by -username and -password.
        /// </summary>
        public string SplunkControlScript { get; set; } = @"C:\Gemini\scripts\SplunkControl.ps1";
        public string SplunkOptInArgs { get; set; } = "-action enable";
        public string SplunkOptOutArgs { get; set; } = "-action disable";
        public int SplunkControlTimeoutMs { get; set; } = 120000;
    }
}
