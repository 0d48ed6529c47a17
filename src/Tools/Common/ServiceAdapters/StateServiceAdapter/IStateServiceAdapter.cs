/*
 * Contract for confirming that instrument services report idle, with failures recorded in Error
 * and raised through StateServiceEvent.
 */
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.StateServiceAdapter
{
    public interface IStateServiceAdapter
    {
        string Error { get; set; }
        StateServiceEvent StateServiceEvent { get; set; }

        Task<bool> EnsureServiceIdle(SMIWindowsService smiService);
        Task<bool> IsCosMxIdle(bool checkHardware);
    }
}
