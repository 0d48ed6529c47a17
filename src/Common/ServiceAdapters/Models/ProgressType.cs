namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    /// <summary>
    /// The steps of an upgrade and install, in the order the main window shows them.
    /// </summary>
    public enum ProgressType
    {
        Bootstrapper,
        PreInstall,
        PreInstallCloseBrowser,
        PreInstallStopServices,
        ApplyUpdates,
        PostInstall,
        PostInstallStartServices,
        PostInstallLaunchBrowser,
    }
}
