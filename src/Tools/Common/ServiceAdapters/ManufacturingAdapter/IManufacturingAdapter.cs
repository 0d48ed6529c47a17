/*
 * Declares the contract for machine setup work: mutable state in Error, ComputerNameChange and
 * BootstrapperEvent, plus setup, install and configuration steps, most reporting a bool result,
 * some asynchronously; the interface itself imposes no call order.
 */
using TalviTo.SMI.Tools.Common.ServiceAdapters.Events;
using System.Threading.Tasks;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.ManufacturingAdapter
{
    public interface IManufacturingAdapter
    {
        string Error { get; set; }
        bool ComputerNameChange { get; set; }
        BootstrapperEvent BootstrapperEvent { get; set; }

        Task Reboot();
        string SetComputerNameFromSerial(string serialNumber);
        Task<bool> ConfigureDateTime();
        Task<bool> ConfigureDisk();
        Task<bool> ConfigurePCBANetworks(string computerName);
        bool SetupInstrumentConfigurationFile(string serialNumber);
        bool SetupDashFiles(string instrumentSerialNumber);
        bool SetupAtoMxConfigurationFiles();
        bool SetupEnviromentVariables();
        bool SetupFirewallRules();
        bool SetupAssets();

        /// <summary>
        /// Arguments defaults to an empty string, so callers may leave it out.
        /// </summary>
        void CreateDesktopShortcut(string shortcutName, string targetPath, string arguments = "");
        Task<bool> InstallPostgres();
        Task<bool> InstallSplunk();
    }
}
