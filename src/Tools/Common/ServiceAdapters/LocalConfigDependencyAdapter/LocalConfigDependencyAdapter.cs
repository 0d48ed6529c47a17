/*
 * Does file maintenance under Constants.SmiLocalDirectory, with every folder built from that root
 * plus a folder name from LocalConfigDependencySettings. Each public method wraps all of its work
 * in try/catch and reports through LogEvent, which raises LocalConfigDependencyEvent and, for
 * errors, overwrites Error. Callers read the bool or string result and then read Error for the
 * reason. The three distortion correction methods form a chain: IsDistortionCorrectionInPlace
 * checks the live folder, LocateArchivedDistortionCorrectionResult returns the newest archive path
 * or "", and that path can be passed to RestoreArchivedDistortionCorrectionResult. The methods
 * contain no await, so each runs to completion before its task is returned.
 */
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.LocalConfigDependencyAdapter
{
    public class LocalConfigDependencyAdapter : ILocalConfigDependencyAdapter
    {
        private readonly LocalConfigDependencySettings settings;
        private readonly ILogger<LocalConfigDependencyAdapter> logger;
        /// <summary>
        /// Supplies the SMI local root and the Config folder name for every path built here.
        /// </summary>
        private readonly Constants constants = new Constants();

        /// <summary>
        /// Nothing in this class resets it after the constructor, so it keeps the most recent error
        /// message even after later calls succeed.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Raised once per LogEvent call, for information messages and error messages alike.
        /// </summary>
        public LocalConfigDependencyEvent LocalConfigDependencyEvent { get; set; }

        public LocalConfigDependencyAdapter(ILogger<LocalConfigDependencyAdapter> logger, IOptions<LocalConfigDependencySettings> options)
        {
            this.logger = logger;
            // The settings are taken from options.Value once and kept for the lifetime of the
            // adapter.
            this.settings = options.Value;
            this.LocalConfigDependencyEvent = new LocalConfigDependencyEvent();
            this.Error = "";
        }

        /// <summary>
        /// Path.Combine returns the settings value alone when that value is a rooted path, so a
        /// rooted setting bypasses SmiLocalDirectory.
        /// </summary>
        private string TrayConfigurationDirectory => Path.Combine(constants.SmiLocalDirectory, settings.TrayConfigurationDirectory);

        private string DistortionCorrectionDirectory => Path.Combine(constants.SmiLocalDirectory, settings.DistortionCorrectionDirectory);

        private string DistortionCorrectionArchiveDirectory => Path.Combine(constants.SmiLocalDirectory, settings.DistortionCorrectionArchiveDirectory);

        /// <summary>
        /// Error-level messages also overwrite Error and are shown bold; an exception's message is
        /// appended after ": ".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            // A null message becomes empty, so the event never carries null text.
            string msg = message ?? "";

            if (ex != null)
            {
                // For example, "Failed to clean up old tray configurations" with an exception
                // whose message is "Access denied" becomes "Failed to clean up old tray
                // configurations: Access denied".
                msg += ": " + ex.Message;
            }

            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                // Information messages leave Error untouched, so Error always holds the last
                // error.
                Error = msg;
                format.IsBold = true;
            }

            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            };

            LocalConfigDependencyEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Deletes the tray configurations whose names match ObsoleteTrayConfigurationPattern.
        /// </summary>
        public async Task<bool> HandleTrayConfigurations()
        {
            try
            {
                string directory = TrayConfigurationDirectory;
                // A missing folder means there is nothing to delete, which counts as success.
                if (!Directory.Exists(directory))
                {
                    LogEvent(LogEventType.Information, $"No tray configurations at '{directory}'.");
                    return true;
                }

                // Only the top folder is searched, using the settings pattern; if one delete
                // throws, the files already deleted stay deleted and the method returns false.
                foreach (string file in Directory.GetFiles(directory, settings.ObsoleteTrayConfigurationPattern))
                {
                    File.Delete(file);
                    LogEvent(LogEventType.Information, $"Deleted old tray configuration {Path.GetFileName(file)}");
                }
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, "Failed to clean up old tray configurations", ex);
                return false;
            }
        }

        /// <summary>
        /// In place when the distortion correction folder (or a subfolder) holds at least one file.
        /// </summary>
        public async Task<bool> IsDistortionCorrectionInPlace()
        {
            try
            {
                string directory = DistortionCorrectionDirectory;
                // Any() stops at the first file found at any depth; a folder holding only empty
                // subfolders counts as not in place.
                bool inPlace = Directory.Exists(directory) && Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).Any();
                LogEvent(LogEventType.Information, inPlace ? "Distortion correction is in place." : $"No distortion correction files in '{directory}'.");
                return inPlace;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, "Failed to check the distortion correction files", ex);
                // An exception also gives false, so a caller tells a failed check from an empty
                // folder only by reading Error.
                return false;
            }
        }

        /// <summary>
        /// The newest .zip in the archive folder by last write time; "" when there is none.
        /// </summary>
        public async Task<string> LocateArchivedDistortionCorrectionResult()
        {
            try
            {
                string directory = DistortionCorrectionArchiveDirectory;
                string newest = Directory.Exists(directory)
                    ? new DirectoryInfo(directory).GetFiles("*.zip").OrderByDescending(f => f.LastWriteTimeUtc).Select(f => f.FullName).FirstOrDefault() ?? ""
                    : "";
                LogEvent(LogEventType.Information, newest == "" ? $"No archived distortion correction result in '{directory}'." : $"Archived distortion correction result: {newest}");
                return newest;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, "Failed to locate an archived distortion correction result", ex);
                // Failure also returns "", the same value as "no archive", so a caller must read
                // Error to tell the two apart.
                return "";
            }
        }

        /// <summary>
        /// Unzips the archived result into the (empty) distortion correction folder.
        /// </summary>
        public async Task<bool> RestoreArchivedDistortionCorrectionResult(string archivedResultFile)
        {
            try
            {
                string directory = DistortionCorrectionDirectory;
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(directory);
                // This ExtractToDirectory overload does not overwrite, so it throws if an
                // extracted file already exists; a null or empty path throws too, and both cases
                // end in the catch with false.
                ZipFile.ExtractToDirectory(archivedResultFile, directory);
                LogEvent(LogEventType.Information, $"Restored distortion correction from {archivedResultFile}");
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to restore distortion correction from '{archivedResultFile}'", ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the file into &lt;smi_local&gt;/Config under its own name, overwriting.
        /// </summary>
        public async Task<bool> HandleTrayScanAreaConfigurationFile(string trayScanAreaConfigurationFile)
        {
            try
            {
                // A missing source sets Error with no exception text appended, for example "Tray
                // scan area configuration file 'x.json' not found."
                if (!File.Exists(trayScanAreaConfigurationFile))
                {
                    LogEvent(LogEventType.Error, $"Tray scan area configuration file '{trayScanAreaConfigurationFile}' not found.");
                    return false;
                }

                // The caller joins the file name with a Windows backslash, which is no separator
                // off Windows.
                string fileName = Path.GetFileName(trayScanAreaConfigurationFile.Replace('\\', Path.DirectorySeparatorChar));
                // The Config folder is not created here; if it is missing, File.Copy throws and
                // the method returns false.
                string destination = Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory, fileName);
                File.Copy(trayScanAreaConfigurationFile, destination, true);
                LogEvent(LogEventType.Information, $"Tray scan area configuration copied to {destination}");
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to copy tray scan area configuration '{trayScanAreaConfigurationFile}'", ex);
                return false;
            }
        }
    }
}
