/*
 * On/off switches for steps after installation. Most default to false, but firmware and graphics
 * driver updates default to true. UserActionCompleteLater has no initializer, so it is also false
 * until configured.
 */
using TalviTo.SMI.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class PostInstallSettings
    {
        public bool HealthMonitorOptInOutPrompt { get; set; } = false;

        public bool HealthMonitorOptInOutExecute { get; set; } = false;

        public bool UserActionRequiredPrompt { get; set; } = false;

        public bool CreateCgsDatabaseIndexes { get; set; } = false;
        
        public bool AtoMxConnectionSettingsMigrate { get; set; } = false;

        public bool ApplyTrayScanAreaConfigurationFile { get; set; } = false;

        public bool UpdateSMIBoardFirmware { get; set; } = true;

        public bool UpdateNvidiaRTXDrivers { get; set; } = true;

        public bool UserActionCompleteLater { get; set; }
    }
}
