namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    /// <summary>
    /// The instrument services, keyed by their short name (CGS, Identity, Application, ...).
    /// </summary>
    public class SMIServicesSettings
    {
        public Dictionary<string, SMIWindowsService> Services { get; set; } = new Dictionary<string, SMIWindowsService>();
    }
}
