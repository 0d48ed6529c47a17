namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    /// <summary>
    /// One instrument service. StartOrder and StopOrder place it in the start and stop sequences;
    /// -1 leaves it out.
    /// </summary>
    public class SMIWindowsService
    {
        public string Name { get; set; } = "";
        public string WindowsServiceName { get; set; } = "";
        public int StartOrder { get; set; } = -1;
        public int StopOrder { get; set; } = -1;
        public StartupType StartupType { get; set; } = StartupType.Automatic;
        public bool CheckHealth { get; set; }
        public string? BaseUrl { get; set; }
        public string ApiScope { get; set; } = "";
        /// <summary>
        /// The service's command line for `sc create binPath=`; empty leaves the service to the
        /// software's own installer.
        /// </summary>
        public string BinaryPath { get; set; } = "";
    }
}
