/*
 * Contract for a one-step settings migration that reports through Error and an event.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter
{
    public interface IMigrateAtoMxConnectionAdapter
    {
        string Error { get; set; }
        MigrateAtoMxConnectionEvent MigrateAtoMxConnectionEvent { get; set; }

        Task<bool> Migrate();
    }
}
