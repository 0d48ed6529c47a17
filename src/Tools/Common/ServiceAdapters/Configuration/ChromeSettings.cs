namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class ChromeSettings
    {
        /// <summary>
        /// Used when the App Paths registry key does not name chrome; a bare name is found through PATH.
        /// </summary>
        public string ChromePath { get; set; } = "chrome.exe";

        /// <summary>
        /// Name of the browser's processes, without ".exe".
        /// </summary>
        public string ProcessName { get; set; } = "chrome";

        /// <summary>
        /// Environment variables (%NAME%) are expanded.
        /// </summary>
        public string CacheDirectory { get; set; } = @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Cache";
    }
}
