/*
 * Derives from BaseEvent with no members; TelemetryServiceAdapter sends its progress messages
 * through it.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter
{
    public class SplunkEvent : BaseEvent { }
}
