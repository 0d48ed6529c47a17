namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall.Configuration
{
    public class InstallPackageSettings
    {
    }
}
