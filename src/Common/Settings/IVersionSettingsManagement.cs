/*
 * Contract to read the installed version; a null result leaves the reason in Error.
 */
namespace TalviTo.SMI.Common.Settings
{
    public interface IVersionSettingsManagement
    {
        string Error { get; set; }

        VersionSettings? Read();
    }
}
