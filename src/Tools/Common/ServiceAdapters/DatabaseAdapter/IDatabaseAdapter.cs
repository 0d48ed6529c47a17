/*
 * Contract for CGS backup and index creation; each returns false on failure, with the reason in
 * Error.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter
{
    public interface IDatabaseAdapter
    {
        string Error { get; set; }
        DatabaseEvent DatabaseEvent { get; set; }

        Task<bool> BackupDatabase(string serialNumber);
        Task<bool> CreateCgsIndexes(string connectionString);
    }
}
