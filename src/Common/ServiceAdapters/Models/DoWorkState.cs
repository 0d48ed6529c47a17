/*
 * Defines the mutable state passed to event subscribers. Its defaults describe an informational,
 * user-visible message with no failure.
 */
using TalviTo.SMI.Common.Install;

namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    /// <summary>
    /// The state that background workers and adapter events carry: the message and its kind, the
    /// step and its progress, and the step's result.
    /// </summary>
    public class DoWorkState
    {
        public string Message { get; set; } = "";
        public LogEventType LogEventType { get; set; } = LogEventType.Information;
        /// <summary>
        /// Each state gets its own format object, so setting IsBold on one does not affect another.
        /// </summary>
        public EventLogFormat EventLogFormat { get; set; } = new EventLogFormat();
        /// <summary>
        /// True by default, so a state is shown to the user unless its producer turns this off.
        /// </summary>
        public bool ShowMessageToUser { get; set; } = true;
        public ProgressType ProgressType { get; set; }
        public ProgressState ProgressState { get; set; }
        public FailureType FailureType { get; set; }
        public string FailureReason { get; set; } = "";
        /// <summary>
        /// Set by default, so readers can check InstallResult.Result without a null test.
        /// </summary>
        public InstallResult InstallResult { get; set; } = new InstallResult();
        public InstallCategoryType InstallCategory { get; set; }
        public string SerialNumber { get; set; } = "";
        public UpgradeMode UpgradeMode { get; set; }
        public string LocalPackageFile { get; set; } = "";
        public bool EnableTelemetry { get; set; }

        /// <summary>
        /// Updates only the message, step, progress, kind and failure reason. Every other field
        /// keeps its value, so reusing one instance carries over fields such as SerialNumber.
        /// </summary>
        public void SetWorkState(string message, ProgressType progressType, ProgressState progressState,
            LogEventType logEventType = LogEventType.Information, string failureReason = "")
        {
            Message = message;
            ProgressType = progressType;
            ProgressState = progressState;
            LogEventType = logEventType;
            // A null failureReason is stored as an empty string, matching the property's default.
            FailureReason = failureReason ?? "";
        }
    }
}
