/*
 * Contract for the online installer: ask the setup server which version comes next, then download
 * and install it. Error and InstallOnlineEvent carry the failure text and the progress messages.
 */
using TalviTo.SMI.Common.Install;

namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall
{
    public interface IInstallOnlineAdapter
    {
        string Error { get; set; }
        InstallOnlineEvent InstallOnlineEvent { get; set; }

        Task<string> GetNextVersion();
        Task<InstallResult> InstallUpdate(bool force, bool quiet);
    }
}
