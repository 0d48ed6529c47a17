/*
 * Contract for backing up configuration and removing earlier installs, reporting through
 * GatherLogsEvent and Error.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.GatherLogs
{
    public interface IGatherLogsAdapter
    {
        string Error { get; set; }
        GatherLogsEvent GatherLogsEvent { get; set; }

        Task<bool> BackupConfiguration(string destination, string serialNumber);
        Task<bool> DeletePreviousInstalls();
    }
}
