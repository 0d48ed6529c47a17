/*
 * Backs up the local config folder to a timestamped zip and deletes the folders of earlier
 * installations listed in the settings. Both operations report through LogEvent, which raises
 * GatherLogsEvent for subscribers and copies error messages into Error. Failures come back as
 * false rather than as exceptions. Neither method awaits anything, so each runs to completion on
 * the calling thread before its task is returned.
 */
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Common.ServiceAdapters.GatherLogs.Configuration;
using TalviTo.SMI.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Common.ServiceAdapters.GatherLogs
{
    public class GatherLogsAdapter : IGatherLogsAdapter
    {
        /// <summary>
        /// Read once from the options at construction; PreviousInstallPaths drives
        /// DeletePreviousInstalls.
        /// </summary>
        private readonly GatherLogsSettings settings;
        private readonly ILogger<GatherLogsAdapter> logger;
        private readonly Constants constants = new Constants();

        /// <summary>
        /// Holds the most recent error message. Successful operations never reset it, so clear it
        /// before a call to tell whether that call failed.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Subscribers attach to EventOccurred on this object. Assigning a new object through the
        /// setter cuts earlier subscribers off from later events.
        /// </summary>
        public GatherLogsEvent GatherLogsEvent { get; set; }

        public GatherLogsAdapter(ILogger<GatherLogsAdapter> logger, IOptions<GatherLogsSettings> options)
        {
            this.logger = logger;
            this.settings = options.Value;
            this.GatherLogsEvent = new GatherLogsEvent();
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
                // A failed delete, for example, reports its own text followed by ": " and the
                // exception message.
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

            // Handlers are invoked synchronously on the calling thread, so they run before the
            // adapter continues.
            GatherLogsEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Zips &lt;smi_local&gt;/Config into &lt;destination&gt;/&lt;sn&gt;_Configuration_&lt;yyyyMMddHHmmss&gt;.zip.
        /// </summary>
        public async Task<bool> BackupConfiguration(string destination, string serialNumber)
        {
            // A null or empty destination is refused before the disk is touched.
            if (string.IsNullOrEmpty(destination))
            {
                LogEvent(LogEventType.Error, "No configuration backup destination is set.");
                return false;
            }

            string source = Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory);
            try
            {
                // Creates the destination along with any missing parent folders, so a new backup
                // location works.
                Directory.CreateDirectory(destination);
                // The file is named by local time to the second. A second backup within the same
                // second targets an existing name, which CreateFromDirectory refuses, so it lands
                // in the catch.
                string zipFile = Path.Combine(destination, $"{serialNumber}_Configuration_{DateTime.Now:yyyyMMddHHmmss}.zip");
                // A missing config folder also fails here and is reported through the catch.
                ZipFile.CreateFromDirectory(source, zipFile);
                LogEvent(LogEventType.Information, $"Configuration backed up to {zipFile}");
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to back up configuration '{source}' to '{destination}'", ex);
                return false;
            }
        }

        /// <summary>
        /// Every existing folder is tried; false when any of them could not be deleted.
        /// </summary>
        public async Task<bool> DeletePreviousInstalls()
        {
            // Starts true, so an empty path list succeeds.
            bool result = true;
            foreach (string path in settings.PreviousInstallPaths)
            {
                try
                {
                    // Folders that are already gone are skipped without a message.
                    if (Directory.Exists(path))
                    {
                        // The delete is recursive, so it removes all contents. A file that cannot
                        // be deleted makes it throw, possibly after part of the folder is already
                        // gone.
                        Directory.Delete(path, true);
                        LogEvent(LogEventType.Information, $"Deleted previous install {path}");
                    }
                }
                catch (Exception ex)
                {
                    LogEvent(LogEventType.Error, $"Failed to delete previous install '{path}'", ex);
                    // A failure does not stop the loop: the remaining folders are still tried, and
                    // Error keeps only the last failure.
                    result = false;
                }
            }
            return result;
        }
    }
}
