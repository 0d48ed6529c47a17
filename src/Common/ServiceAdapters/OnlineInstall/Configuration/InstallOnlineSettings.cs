namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.Configuration
{
    public class InstallOnlineSettings
    {
        /// <summary>
        /// The setup server's folder for CosMx (the host of GeneralSettings.DefaultSetupUri).
        /// </summary>
        public string SetupUri { get; set; } = "http://setup.atomx.example/CosMx";

        /// <summary>
        /// Relative to SetupUri: JSON {"Version":"1.3.0.0"} naming the version to install.
        /// </summary>
        public string LatestVersionFile { get; set; } = "latest.json";

        /// <summary>
        /// The package URL: {0} is SetupUri (without a trailing '/'), {1} the version.
        /// </summary>
        public string PackageUrlFormat { get; set; } = "{0}/{1}/CosMx-{1}.zip";

        /// <summary>
        /// Where downloaded packages are kept.
        /// </summary>
        public string DownloadDirectory { get; set; } = @"C:\CosMxSetup\Downloads";

        public int RequestTimeoutSeconds { get; set; } = 30;

        public int DownloadTimeoutMinutes { get; set; } = 60;
    }
}
