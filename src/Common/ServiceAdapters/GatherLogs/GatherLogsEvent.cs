/*
 * Gives the logs adapter its own event type built on BaseEvent.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Common.ServiceAdapters.GatherLogs
{
    public class GatherLogsEvent : BaseEvent { }
}
