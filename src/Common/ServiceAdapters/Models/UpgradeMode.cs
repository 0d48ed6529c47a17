namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    /// <summary>
    /// Where the update comes from; Local (a package file chosen in the main window) is another
    /// name for Package.
    /// </summary>
    public enum UpgradeMode
    {
        wyUpdate,
        Online,
        Package,
        Local = Package,
    }
}
