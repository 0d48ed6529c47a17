/*
 * BaseEvent subtype through which DatabaseAdapter raises its backup and index messages.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter
{
    public class DatabaseEvent : BaseEvent { }
}
