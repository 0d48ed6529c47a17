namespace TalviTo.SMI.Common.NetworkManagement
{
    public class NetworkManagementSettings
    {
        /// <summary>
        /// The online update resources that must be reachable before an online upgrade; {0} in a
        /// URL is replaced by the version to install.
        /// </summary>
        public List<string> UpdateUrls { get; set; } = new List<string>();

        public int UrlCheckTimeoutSeconds { get; set; } = 10;
    }
}
