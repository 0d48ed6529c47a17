/*
 * Adds no members to BaseEvent; it only gives that event its own type.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter
{
    public class FirmwareUpdateEvent : BaseEvent { }
}
