/*
 * Event through which the driver-update adapter raises its log messages; it adds nothing to
 * BaseEvent.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate.Models
{    
    public class NVidiaUpdateEvent : BaseEvent { }
}
