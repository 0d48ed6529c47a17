namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    /// <summary>
    /// Upgrade runs the steps up to applying the update; Install runs the steps after it.
    /// </summary>
    public enum InstallCategoryType
    {
        Upgrade,
        Install,
    }
}
