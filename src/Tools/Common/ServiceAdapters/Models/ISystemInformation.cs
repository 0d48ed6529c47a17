namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Models
{
    /// <summary>
    /// Facts about this instrument PC and the version rules an upgrade must pass; Error says why
    /// the last check failed.
    /// </summary>
    public interface ISystemInformation
    {
        string Error { get; set; }
        string GetCosMxVersion(string? versionFile = null);
        string GetServiceEnviroment(string serviceName);
        string GetAtoMxEnvironment();
        string GetComputerName();
        bool IsBootstrapperSupported(List<string> supportedVersions, string currentVersion, bool supportAllVersions);
        bool IsUpgradeSupported(string targetVersion, string currentVersion, UpdateType updateType);
    }
}
