/*
 * Switches and values for checks and preparation before installation: browser handling, service
 * and idle-state checks, backups, environment, serial number, network and disk-space checks, and
 * cleanup of earlier installs. ExpectedEnvironment defaults to "Production" and InstallDrive to
 * "C:". The ones off by default are the hardware service and hardware idle checks, database
 * backup, and the two properties with no initializer.
 */
using TalviTo.SMI.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class PreInstallSettings
    {
        public bool CloseBrowser { get; set; } = true;
        
        public bool EnsureServicesRunning { get; set; } = true;

        public bool EnsureHardwareServiceRunning { get; set; } = false;

        public bool CheckHardwareIdleState { get; set; } = false;
        
        public bool CheckIdleState {  get; set; } = true;

        public bool BackupConfiguration { get; set; } = true;

        public bool BackupDatabase { get; set; } = false;

        /// <summary>
        /// This has no initializer, so it is null until configuration supplies a path.
        /// </summary>
        public string BackupConfigurationDestination { get; set; }

        public bool CheckEnvironmentState { get; set; } = true;

        public string ExpectedEnvironment { get; set; } = "Production";

        public bool CheckDeviceSerialNumber { get; set; } = true;

        public bool BatchCompleteness { get; set; } = true; 

        public bool CheckNetworkCommunication {  get; set; } = true;

        public bool DeletePreviousInstalls { get; set; } = true;

        public bool CheckDiskSpace {  get; set; } = true;

        public string InstallDrive { get; set; } = "C:";

        public bool ClearBrowserCache { get; set; } = true;

        public bool ConfigureSplunkServer {  get; set; }

        public bool CheckLocalConfigDependency { get; set; }
    }
}
