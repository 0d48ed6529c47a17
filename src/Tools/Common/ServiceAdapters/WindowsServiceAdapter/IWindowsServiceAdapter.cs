/*
 * Contract for starting, stopping, installing and checking Windows services and for setting
 * firewall rules. Boolean results leave the failure reason in Error, ToggleServicesEvent carries
 * progress messages, and WindowsServiceAdapter implements it.
 */
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter
{
    public interface IWindowsServiceAdapter
    {
        string Error { get; set; }
        ToggleServicesEvent ToggleServicesEvent { get; set; }

        Task<bool> CheckNetworkCommunication(string uri);
        bool StartService(string serviceName);
        bool StopService(string serviceName);
        bool RestartService(string serviceName);
        Task<bool> EnsureServiceHealth(SMIWindowsService smiService);
        bool ToggleCosMxServices(ServiceControl serviceControl);
        Task<bool> CleanupHardwareDriverServices();
        bool InstallCosMxServices();
        bool SetServiceStartupType(string serviceName, StartupType startupType);
        bool SetFirewallRule(string application, string name, string action, string args);
        bool IsServiceInstalled(string serviceName);
    }
}
