using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter
{
    public class FirmwareUpdateAdapter : IFirmwareUpdateAdapter
    {
        private readonly FirmwareUpdateSettings settings;
        private readonly IProcessMgr processMgr;
        private readonly IInstrumentSettingsManagement instrumentSettingsManagement;

        private readonly ILogger<FirmwareUpdateAdapter> logger;

        public string Error { get; set; }

        public FirmwareUpdateEvent FirmwareUpdateEvent { get; set; }

        public FirmwareUpdateAdapter(ILogger<FirmwareUpdateAdapter> logger, IOptions<FirmwareUpdateSettings> options, IProcessMgr processMgr,
            IInstrumentSettingsManagement instrumentSettingsManagement)
        {
            this.logger = logger;
            this.settings = options.Value;
            this.processMgr = processMgr;
            this.instrumentSettingsManagement = instrumentSettingsManagement;
            this.FirmwareUpdateEvent = new FirmwareUpdateEvent();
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
                Error = msg;
                format.IsBold = true;
            }

            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            };

            FirmwareUpdateEvent.TriggerEvent(doWorkState);
        }

        private static bool IsHardware(InstrumentSettings instrumentSettings)
        {
            return string.Equals(instrumentSettings.MachineType, "Hardware", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the instrument settings name a "Hardware" machine; unreadable settings count
        /// as not hardware, with the reason in Error.
        /// </summary>
        public bool IsHardwareEnvironment()
        {
            var instrumentSettings = instrumentSettingsManagement.Read();
            if (instrumentSettings == null)
            {
                Error = instrumentSettingsManagement.Error;
                logger.LogError("Instrument settings could not be read: {Error}", Error);
                return false;
            }

            return IsHardware(instrumentSettings);
        }

        /// <summary>
        /// Returns true on a Simulator, when the tool ran with exit code zero or is absent, and false
        /// on unreadable instrument settings, a nonzero exit code or any exception; the end message
        /// is always raised.
        /// </summary>
        public async Task<bool> UpdateControlBoardFirmware()
        {
            LogEvent(LogEventType.Information, "Begin control board firmware update.");

            try
            {
                var instrumentSettings = instrumentSettingsManagement.Read();
                if (instrumentSettings == null)
                {
                    LogEvent(LogEventType.Error, $"Failed to read the machine type. {instrumentSettingsManagement.Error}");
                    return false;
                }

                if (!IsHardware(instrumentSettings))
                {
                    LogEvent(LogEventType.Information, "Skipping control board firmware update on a Simulator");
                    return true;
                }

                // A missing tool means this package does not deploy the firmware, so it counts as
                // success rather than failure.
                if (!File.Exists(settings.FirmwareUpdateTool))
                {
                    LogEvent(LogEventType.Information, $"Control board firmware tool not found at expected path: {settings.FirmwareUpdateTool}");
                    LogEvent(LogEventType.Information, "Control board firmware update is not deployed with this update package.");
                    return true;
                }

                LogEvent(LogEventType.Warning, "CosMx control board firmware update in progress. Do not shut down or power off the instrument.");
                var processResult = await processMgr.ExecuteShellCommand(
                    settings.FirmwareUpdateTool,
                    settings.FirmwareUpdateToolArgs,
                    settings.FirmwareUpdateToolTimeoutMs);

                // On a nonzero exit code the process output becomes the error message.
                if (processResult.ExitCode != 0)
                {
                    LogEvent(LogEventType.Error, processResult.Output);
                    return false;
                }

                LogEvent(LogEventType.Information, "Control board firmware update completed successfully.");
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, "Failed to update control board firmware.", ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End control board firmware update.");
            }
        }
    }
}
