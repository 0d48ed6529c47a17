/*
 * Batch check contract: the result from AreBatchesComplete, messages through BatchEvent and Error.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.BatchAdapter
{
    public interface IBatchAdapter
    {
        string Error { get; set; }
        BatchEvent BatchEvent { get; set; }

        Task<bool> AreBatchesComplete();
    }
}
