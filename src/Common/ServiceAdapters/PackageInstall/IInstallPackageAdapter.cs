/*
 * Contract for checking and extracting update packages and for finding the folder to browse for
 * them. A null or false result leaves the reason in Error.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    public interface IInstallPackageAdapter
    {
        string Error { get; set; }
        InstallPackageEvent InstallPackageEvent { get; set; }

        string? GetPackageVersion(string packageFile);
        bool ExtractPackage(string packageFile);
        string? GetDownloadsPath();
    }
}
