/*
 * Drives the manufacturing run. Method defaults to "Manufacturing", and every on/off switch here
 * defaults to true: package extraction, service registration, startup-type changes for two Windows
 * services, the prerequisite and firmware installs, and renaming the computer. Each of the two
 * services is described by an SMIWindowsService with a target StartupType. The six nested settings
 * objects at the end are created by initializers, so each starts non-null.
 */
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class ManufacturingSettings
    {
        public string Method { get; set; } = "Manufacturing";
        
        public bool ExtractPackage { get; set; } = true;

        public bool RegisterServices { get; set; } = true;

        /// <summary>
        /// Defaults to Disabled for the display container service, and
        /// ChangeNVDisplayServiceStartupType below is its matching switch.
        /// </summary>
        public SMIWindowsService NVDisplayService { get; set; } = 
            new SMIWindowsService()
            {
                Name = "NVDisplay",
                WindowsServiceName = "NVDisplay.ContainerLocalSystem",
                StartOrder = -1,   //This is a windows service, do not start
                StopOrder = -1,    //This is a windows service, do not stop
                StartupType = StartupType.Disabled,
            };

        public bool ChangeNVDisplayServiceStartupType { get; set; } = true;

        /// <summary>
        /// Defaults to Automatic for the system service, and ChangeSytemServiceStartupType is its
        /// matching switch.
        /// </summary>
        public SMIWindowsService SystemService {  get; set; } = 
            new SMIWindowsService()
            {
                Name = "System",
                WindowsServiceName = "TalviTo.SMI.Services.System",
                StartOrder = -1,   //This is a windows service, do not start
                StopOrder = -1,     //This is a windows service, do not stop
                StartupType = StartupType.Automatic,
            };

        public bool ChangeSytemServiceStartupType { get; set; } = true;

        public bool InstallPostgres { get; set; } = true;

        public bool InstallSplunk { get; set; } = true;

        public bool InstallFirmware { get; set; } = true;

        public bool ChangeComputerName { get; set; } = true;

        public AssetPaths AssetPaths { get; set; } = new AssetPaths();
        public DateTimeSettings DateTimeSettings { get; set; } = new DateTimeSettings();
        public DiskSettings DiskSettings { get; set; } = new DiskSettings();
        public NetworkAdapterSettings NetworkAdapterSettings { get; set; } = new NetworkAdapterSettings();
        public FirewallRulesSettings FirewallRulesSettings { get; set; } = new FirewallRulesSettings();
        public RebootSettings RebootSettings { get; set; } = new RebootSettings();


    }
}
