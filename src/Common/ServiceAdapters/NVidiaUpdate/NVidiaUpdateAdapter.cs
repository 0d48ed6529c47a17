/*
 * Runs the NVIDIA driver installer as one update step and reports progress through an event.
 * NVidiaUpdateWorkflow checks for the installer at the configured path, runs it through the
 * process manager with the configured arguments and timeout, and turns the outcome into a bool.
 * Messages are wrapped in a DoWorkState and fired on the shared NVidiaUpdateEvent. Error-level
 * messages sent through LogEvent are also copied into the Error property, so a caller can read the
 * reason after a false result.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate.Models;
using System;
using System.Threading.Tasks;

namespace TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate
{
    public interface INVidiaUpdateAdapter
    {
        string Error { get; set; }

        public NVidiaUpdateEvent NVidiaUpdateEvent { get; set; }

        Task<bool> NVidiaUpdateWorkflow();
    }

    public class NVidiaUpdateAdapter : INVidiaUpdateAdapter
    {
        private readonly NVidiaUpdateSettings settings;
        private readonly IProcessMgr processMgr;

        private readonly ILogger<NVidiaUpdateAdapter> logger;

        /// <summary>
        /// Starts empty and keeps the last Error-level message from LogEvent; nothing here resets
        /// it between runs.
        /// </summary>
        public string Error { get; set; }

        public NVidiaUpdateEvent NVidiaUpdateEvent { get; set ; }

        public NVidiaUpdateAdapter(ILogger<NVidiaUpdateAdapter> logger, IOptions<NVidiaUpdateSettings> options, IProcessMgr processMgr)
        {
            this.logger = logger;
            this.settings = options.Value;
            this.processMgr = processMgr;
            this.NVidiaUpdateEvent = new NVidiaUpdateEvent();
            this.Error = "";
        }

        /// <summary>
        /// With an exception, its message is appended after a colon, giving for example "Failed to
        /// update nVidia driver.: &lt;exception message&gt;".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            string msg = message ?? "";

            if (ex != null)
            {
                msg += ": " + ex.Message;
            }

            EventLogFormat format = new EventLogFormat();
            // Error entries are shown in bold and also stored in Error.
            if (logEventType == LogEventType.Error)
            {
                Error = msg;
                format.IsBold = true;
            }

            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            };

            NVidiaUpdateEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Output written to standard error is raised at Error level. It goes through TriggerEvent,
        /// so it neither updates Error nor sets a format.
        /// </summary>
        private void LogShellOutput(string data, string scriptName, OutputType outputType)
        {
            var logEventType = LogEventType.Info;
            if (outputType == OutputType.StandardError)
            {
                logEventType = LogEventType.Error;
            }

            TriggerEvent(scriptName + ": " + data, logEventType);
        }

        private void TriggerEvent(string msg, LogEventType logEventType)
        {
            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg
            };

            NVidiaUpdateEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Returns true when the installer exits with code 0 or is absent. Returns false on a
        /// nonzero exit code or any thrown exception.
        /// </summary>
        public async Task<bool> NVidiaUpdateWorkflow()
        {
            LogEvent(LogEventType.Info, "Begin nVidia driver update.");

            try
            {
                // A missing installer counts as success, because the update package may not
                // include the driver.
                if (System.IO.File.Exists(this.settings.NVidiaUpdateExePath))
                {
                    var processResult = await this.processMgr.ExecuteShellCommand(
                        this.settings.NVidiaUpdateExePath,
                        this.settings.NVidiaUpdateExeArgs,
                        this.settings.NVidiaUpdateCommandTimeoutMs);

                    // Any nonzero exit code is a failure, and the process output becomes the Error
                    // text.
                    if (processResult.ExitCode != 0)
                    {
                        LogEvent(LogEventType.Error, processResult.Output);
                        return false;
                    }

                    return true;
                }
                else
                {
                    LogEvent(LogEventType.Info, $"nVidia driver installer not found at expected path: {this.settings.NVidiaUpdateExePath}");
                    LogEvent(LogEventType.Info, $"nVidia driver update is not deployed with this update package.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to update nVidia driver.", ex);
                return false;
            }
            finally
            {
                // Runs after every return and after the catch, so "End" is always the last
                // message.
                LogEvent(LogEventType.Info, "End nVidia driver update.");
            }
        }
    }
}
