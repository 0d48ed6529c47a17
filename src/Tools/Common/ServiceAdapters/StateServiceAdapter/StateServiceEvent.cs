/*
 * Derives from BaseEvent and adds no members of its own.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.StateServiceAdapter
{
    public class StateServiceEvent : BaseEvent { }
}
