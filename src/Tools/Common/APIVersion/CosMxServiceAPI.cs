using TalviTo.SMI.Common.Settings;

namespace TalviTo.SMI.Tools.Common.APIVersion
{
    /// <summary>
    /// Maps a CosMx software version to the service API generation it speaks, by major.minor:
    /// up to 1.1, 1.2, 1.3, and 1.4 for anything newer or unreadable.
    /// </summary>
    public class CosMxServiceAPI : ICosMxServiceAPI
    {
        private readonly IVersionSettingsManagement versionSettingsManagement;

        public CosMxServiceAPI(IVersionSettingsManagement versionSettingsManagement)
        {
            this.versionSettingsManagement = versionSettingsManagement;
        }

        /// <summary>
        /// An empty version means the installed one, read through the version settings.
        /// </summary>
        public CosMxAPIVersion GetCosMxAPIVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                version = versionSettingsManagement.Read()?.Version ?? "";
            }

            if (!Version.TryParse(version, out Version? parsed))
            {
                return CosMxAPIVersion.AS_1_4;
            }

            Version majorMinor = new Version(parsed.Major, parsed.Minor);
            if (majorMinor <= new Version(1, 1))
            {
                return CosMxAPIVersion.AS_1_1;
            }
            if (majorMinor == new Version(1, 2))
            {
                return CosMxAPIVersion.AS_1_2;
            }
            if (majorMinor == new Version(1, 3))
            {
                return CosMxAPIVersion.AS_1_3;
            }
            return CosMxAPIVersion.AS_1_4;
        }
    }
}
