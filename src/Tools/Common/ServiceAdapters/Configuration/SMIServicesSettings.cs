namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    /// <summary>
    /// The instrument services, keyed by their short name (CGS, Identity, Application, ...).
    /// </summary>
    public class SMIServicesSettings
    {
        public Dictionary<string, SMIWindowsService> Services { get; set; } = new Dictionary<string, SMIWindowsService>();
        /// <summary>
        /// Windows names of the hardware driver services that are stopped and deleted before an
        /// upgrade.
        /// </summary>
        public List<string> HardwareDriverServices { get; set; } = new List<string>();
    }
}
