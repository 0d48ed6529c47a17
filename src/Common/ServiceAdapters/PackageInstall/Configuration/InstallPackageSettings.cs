namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall.Configuration
{
    public class InstallPackageSettings
    {
        /// <summary>
        /// The folder the package browser opens in. Empty means the current user's Downloads
        /// folder.
        /// </summary>
        public string DownloadsPath { get; set; } = "";
    }
}
