/*
 * Switches telemetry on or off by running a PowerShell control script through IProcessMgr. The
 * script path, arguments, credentials and timeout all come from HealthMonitoringSettings.
 * TelemetryOptIn and TelemetryOptOut differ only in the step name and argument string they pass to
 * RunSplunkControl. Progress, script output and failures go out as DoWorkState messages through
 * SplunkEvent. The last failure text is kept in Error, and failed results also return it as their
 * Output.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Common.ProcessManager.Models;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter
{
    public class TelemetryServiceAdapter : ITelemetryServiceAdapter
    {
        private readonly HealthMonitoringSettings settings;
        private readonly IProcessMgr processMgr;

        private readonly ILogger<TelemetryServiceAdapter> logger;

        public string Error { get; set; }

        public SplunkEvent SplunkEvent { get; set; }

        public TelemetryServiceAdapter(ILogger<TelemetryServiceAdapter> logger, IOptions<HealthMonitoringSettings> options, IProcessMgr processMgr)
        {
            this.logger = logger;
            this.settings = options.Value;
            this.processMgr = processMgr;
            this.SplunkEvent = new SplunkEvent();
            this.Error = "";
        }

        /// <summary>
        /// Error-level messages also overwrite Error and are shown bold; an exception's message is
        /// appended after ": ".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            string msg = message ?? "";

            if (ex != null)
            {
                msg += ": " + ex.Message;
            }

            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                // RunSplunkControl relies on this: right after logging an error it returns Error
                // as the result's Output.
                Error = msg;
                format.IsBold = true;
            }

            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            };

            SplunkEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Passed to ExecutePowerShellScript as the output callback. Error output becomes an
        /// Error-level event, but it goes through TriggerEvent, so it is not bold and does not
        /// change Error. For example, data "access denied" on the Error stream for script name
        /// "ctl.ps1" is sent as "ctl.ps1: access denied".
        /// </summary>
        private void LogShellOutput(string data, string scriptName, OutputType outputType)
        {
            var logEventType = LogEventType.Information;
            if (outputType == OutputType.Error)
            {
                logEventType = LogEventType.Error;
            }

            TriggerEvent(scriptName + ": " + data, logEventType);
        }

        /// <summary>
        /// Sends a plain message with no EventLogFormat and leaves Error unchanged.
        /// </summary>
        private void TriggerEvent(string msg, LogEventType logEventType)
        {
            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg
            };

            SplunkEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes inner quotes with a backslash, as
        /// ManufacturingAdapter quotes the Splunk credentials.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // For example, a"b becomes "a\"b", and null becomes a pair of empty quotes.
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        public Task<ProcessResult> TelemetryOptIn()
        {
            return RunSplunkControl("opt-in", settings.SplunkOptInArgs);
        }

        public Task<ProcessResult> TelemetryOptOut()
        {
            return RunSplunkControl("opt-out", settings.SplunkOptOutArgs);
        }

        /// <summary>
        /// Runs the control script with the action arguments and the Splunk credentials; a missing
        /// script or an exception gives exit code 1 with the reason as Output.
        /// </summary>
        private async Task<ProcessResult> RunSplunkControl(string step, string actionArgs)
        {
            // This is logged before the try, so the begin message appears even when the script is
            // missing; the finally block pairs it with the end message on every path.
            LogEvent(LogEventType.Information, $"Begin telemetry {step}.");
            try
            {
                string scriptPath = settings.SplunkControlScript;
                // File.Exists also returns false for a null or empty path, so an unset
                // SplunkControlScript ends here.
                if (!File.Exists(scriptPath))
                {
                    LogEvent(LogEventType.Error, $"Splunk control script does not exist. {scriptPath}");
                    return new ProcessResult { Completed = false, ExitCode = 1, Output = Error };
                }

                // The credentials are left out of the event text.
                LogEvent(LogEventType.Information, $"Executing Splunk control script {scriptPath} {actionArgs}");
                // With example actionArgs "-x" and user u, this builds: -x -username "u" -password
                // followed by the quoted password.
                string args = $"{actionArgs} -username {QuoteArgument(settings.SplunkUser)} -password {QuoteArgument(settings.SplunkPwd)}";
                var processResult = await processMgr.ExecutePowerShellScript(scriptPath, args, settings.SplunkControlTimeoutMs, LogShellOutput);
                // A nonzero exit copies the script's Output into Error but still returns the
                // result unchanged. A zero exit leaves Error as earlier calls left it, since
                // nothing here clears it.
                if (processResult.ExitCode != 0)
                {
                    Error = processResult.Output;
                }

                return processResult;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the process manager, becomes a result with
                // exit code 1; the exception's message is appended after ": ".
                LogEvent(LogEventType.Error, $"Failed to run telemetry {step}", ex);
                return new ProcessResult { Completed = false, ExitCode = 1, Output = Error };
            }
            finally
            {
                LogEvent(LogEventType.Information, $"End telemetry {step}.");
            }
        }
    }
}
