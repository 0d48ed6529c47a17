/*
 * BaseEvent subtype through which BatchAdapter raises its check messages.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.BatchAdapter
{
    public class BatchEvent : BaseEvent { }
}
