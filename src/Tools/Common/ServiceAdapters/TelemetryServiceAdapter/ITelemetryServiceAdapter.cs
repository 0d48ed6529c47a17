/*
 * Contract for telemetry opt-in and opt-out; each call returns a ProcessResult and leaves failure
 * text in Error.
 */
using TalviTo.SMI.Common.ProcessManager.Models;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter
{
    public interface ITelemetryServiceAdapter
    {
        string Error { get; set; }
        SplunkEvent SplunkEvent { get; set; }

        Task<ProcessResult> TelemetryOptIn();
        Task<ProcessResult> TelemetryOptOut();
    }
}
