/*
 * BaseEvent subtype through which FakeBootStrapperAdapter's TriggerEvent raises every step
 * message.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Events
{
    public class BootstrapperEvent : BaseEvent { }
}
