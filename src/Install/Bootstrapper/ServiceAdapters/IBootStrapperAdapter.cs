/*
 * Contract for the installer back end that the bootstrapper calls. Asynchronous calls fetch the
 * latest version, stop and start services, apply updates, close and open the browser, and run pre-
 * and post-installation steps. Each call except the version query returns an InstallResult. Error
 * carries error text, TriggerEvent takes a message with a LogEventType, and BootstrapperEvent is a
 * settable event object.
 */
using TalviTo.SMI.Common.Install;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Events;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.ServiceAdapters
{
    public interface IBootStrapperAdapter
    {
        string? Error { get; set; }

        BootstrapperEvent BootstrapperEvent { get; set; }

        void TriggerEvent(string msg, LogEventType logEventType);

        Task<SoftwareVersion> GetLatestVersion(string updateType = ""); //No update type uses the default

        Task<InstallResult> StopCosMx();
        Task<InstallResult> StartCosMx();

        Task<InstallResult> ApplyUpdates(string version, string updateType = "", UpgradeMode mode = UpgradeMode.wyUpdate, string localPackageFile = ""); //No update type uses the default, and empty local package file downloads

        Task<InstallResult> CloseBrowser();

        Task<InstallResult> OpenBrowser();

        Task<InstallResult> PreInstallation(string serialNumber, UpgradeMode mode = UpgradeMode.wyUpdate);

        Task<InstallResult> PostInstallation(string serialNumber, bool enableTelemetry);
        
    }
}
