/*
 * Lists the progress states a setup step can report.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    public enum ProgressState
    {
        None,
        Working,
        Paused,
        Success,
        Failure,
    }
}
