namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    /// <summary>
    /// Why an upgrade compatibility check failed.
    /// </summary>
    public enum FailureType
    {
        None,
        NetworkUnavailable,
        UrlCheckFailure,
        ExceptionTriggered,
        BootstrapperNotSupported,
        UpgradePathNotSupported,
        PackageInvalid,
    }
}
