using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter
{
    public class MigrateAtoMxConnectionEvent : BaseEvent { }
}
