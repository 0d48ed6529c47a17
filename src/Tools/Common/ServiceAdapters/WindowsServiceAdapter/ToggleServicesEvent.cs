/*
 * Derives from BaseEvent with no members; WindowsServiceAdapter sends its progress and error
 * messages through it.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter
{
    public class ToggleServicesEvent : BaseEvent { }
}
