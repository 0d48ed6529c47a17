/*
 * Checks and unpacks update packages and finds the folder the package browser starts in.
 * GetPackageVersion and ExtractPackage both work through IZipAdapter: the first reads the root
 * version file and accepts it only if its Version parses, the second writes the whole archive over
 * smi_home. GetPackageVersion and GetDownloadsPath set Error directly without raising an event,
 * while ExtractPackage reports through InstallPackageEvent via LogEvent. GetDownloadsPath prefers
 * the configured path and otherwise asks the platform, calling shell32 on Windows.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Runtime.InteropServices;
using System.Text.Json;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall.Configuration;
using TalviTo.SMI.Common.Settings;

namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    /// <summary>
    /// Reads and extracts update packages: .zip archives with VersionSettings.json at their root,
    /// extracted over smi_home.
    /// </summary>
    public class InstallPackageAdapter : IInstallPackageAdapter
    {
        /// <summary>
        /// Prefix shared by every error message from GetPackageVersion.
        /// </summary>
        private const string InvalidPackage = "The selected file is not a valid update package.";
        /// <summary>
        /// Looked up at the archive root; smi_home holds a file of the same name once a package has
        /// been extracted there.
        /// </summary>
        private const string VersionFile = "VersionSettings.json";

        /// <summary>
        /// Passed to SHGetKnownFolderPath to select the known folder that KnownDownloadsFolder
        /// returns.
        /// </summary>
        private static readonly Guid DownloadsFolderId = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        private readonly ILogger<InstallPackageAdapter> logger;
        private readonly IZipAdapter zipAdapter;
        private readonly InstallPackageSettings settings;
        private readonly Environment.Constants constants = new Environment.Constants();

        public string Error { get; set; }

        public InstallPackageEvent InstallPackageEvent { get; set; }

        public InstallPackageAdapter(ILogger<InstallPackageAdapter> logger, IZipAdapter zipAdapter, IOptions<InstallPackageSettings> options)
        {
            this.logger = logger;
            this.zipAdapter = zipAdapter;
            this.settings = options.Value;
            this.InstallPackageEvent = new InstallPackageEvent();
            this.Error = "";
        }

        /// <summary>
        /// Error-level messages also overwrite Error and are shown bold; an exception's message
        /// is appended after ": ".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            string msg = message ?? "";

            if (ex != null)
            {
                msg += ": " + ex.Message;
                // The exception object goes to the logger; the appended text above goes only to
                // the event and to Error.
                logger.LogError(ex, message);
            }

            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                Error = msg;
                format.IsBold = true;
            }

            InstallPackageEvent.TriggerEvent(new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            });
        }

        /// <summary>
        /// The Version of the package's root VersionSettings.json, or null with Error saying why
        /// the file is not a valid package.
        /// </summary>
        public string? GetPackageVersion(string packageFile)
        {
            string? text;
            try
            {
                // Checked first so that a missing file gets its own message rather than a zip
                // error.
                if (!File.Exists(packageFile))
                {
                    Error = $"{InvalidPackage} The file does not exist.";
                    return null;
                }
                // Returns null when the entry is absent; throws when the file is not a readable
                // zip archive.
                text = zipAdapter.ReadEntryText(packageFile, VersionFile);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetPackageVersion {PackageFile}", packageFile);
                Error = $"{InvalidPackage} It cannot be read as a zip archive: {ex.Message}";
                return null;
            }

            if (text == null)
            {
                Error = $"{InvalidPackage} It has no {VersionFile} at its root.";
                return null;
            }

            string? version = null;
            try
            {
                version = JsonSerializer.Deserialize<VersionSettings>(text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })?.Version?.Trim();
            }
            catch (JsonException ex)
            {
                logger.LogError(ex, "GetPackageVersion {PackageFile}", packageFile);
            }
            // A version must have two to four numeric parts, such as "2.1.0".
            if (!Version.TryParse(version, out _))
            {
                Error = $"{InvalidPackage} Its {VersionFile} holds no valid Version.";
                return null;
            }
            return version;
        }

        /// <summary>
        /// Extracts the package over smi_home, overwriting the files there.
        /// </summary>
        public bool ExtractPackage(string packageFile)
        {
            // Packages are always extracted to smi_home, never to a folder the caller chooses.
            string destination = constants.SmiHomeDirectory;
            LogEvent(LogEventType.Information, $"Begin extracting package {packageFile} to {destination}.");
            try
            {
                Directory.CreateDirectory(destination);
                // The count is whatever the zip adapter reports and is used only in the message.
                int files = zipAdapter.ExtractToDirectory(packageFile, destination);
                LogEvent(LogEventType.Information, $"Extracted {files} files.");
                return true;
            }
            catch (Exception ex)
            {
                // The Error-level event sets Error, which InstallOnlineAdapter passes on as its
                // failure reason.
                LogEvent(LogEventType.Error, $"Failed to extract package {packageFile} to {destination}", ex);
                return false;
            }
            finally
            {
                // Runs on both success and failure, so every extraction is bracketed by a begin
                // event and an end event.
                LogEvent(LogEventType.Information, "End extracting package.");
            }
        }

        /// <summary>
        /// DownloadsPath when set, else the user's Downloads folder (Windows' known folder, or
        /// Downloads in the user profile elsewhere); null with Error when that folder does not
        /// exist.
        /// </summary>
        public string? GetDownloadsPath()
        {
            // A non-empty configured path is used as given, but it must still exist (checked
            // below).
            string path = settings.DownloadsPath;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    // On Windows the known-folder lookup is used, so a relocated Downloads folder
                    // is still found; elsewhere the path is the user profile plus "Downloads".
                    path = System.Environment.OSVersion.Platform == PlatformID.Win32NT
                        ? KnownDownloadsFolder()
                        : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads");
                }
            }
            catch (Exception ex)
            {
                // Catches the exception that KnownDownloadsFolder throws for a failing HRESULT.
                logger.LogError(ex, "GetDownloadsPath");
                Error = $"The Downloads folder cannot be found: {ex.Message}";
                return null;
            }
            if (!Directory.Exists(path))
            {
                Error = $"The Downloads folder {path} does not exist.";
                return null;
            }
            return path;
        }

        private static string KnownDownloadsFolder()
        {
            // A flags value of 0 and a null token ask for the current user's folder. A failure
            // HRESULT throws here, before the pointer is used.
            Marshal.ThrowExceptionForHR(SHGetKnownFolderPath(DownloadsFolderId, 0, IntPtr.Zero, out IntPtr pathPtr));
            try
            {
                // The string is copied into managed memory before the native buffer is freed
                // below.
                return Marshal.PtrToStringUni(pathPtr)!;
            }
            finally
            {
                // The shell allocates the buffer with the COM task allocator, so it is released
                // with FreeCoTaskMem. Doing this in finally releases it even if the conversion
                // throws.
                Marshal.FreeCoTaskMem(pathPtr);
            }
        }

        /// <summary>
        /// LPStruct marshals the Guid by reference, as the native function expects a pointer to the
        /// folder ID.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
    }
}
