/*
 * Installs whatever version a setup server's latest-version JSON file names. GetNextVersion
 * fetches that file and checks the version. InstallUpdate builds the package URL from it and
 * downloads the package through IDownloadAdapter, then checks the package's own version with
 * IInstallPackageAdapter before anything changes on disk. It then runs the PowerShell deploy
 * script to uninstall (unless this is a clean install), extracts the package over smi_home, and
 * runs the script again to install and start. Progress goes out through InstallOnlineEvent, and
 * Error holds the latest failure text, written both by GetNextVersion and by every Error-level
 * event.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Json;
using TalviTo.SMI.Common.Install;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.Configuration;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall;
using TalviTo.SMI.Common.Settings;

namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall
{
    /// <summary>
    /// Installs the version that the setup server names: downloads its package and installs it
    /// the way BootStrapperAdapter.ApplyUpdates installs a local package.
    /// </summary>
    public class InstallOnlineAdapter : IInstallOnlineAdapter
    {
        /// <summary>
        /// File name of the deploy script, run from smi_home's scripts folder and also quoted in
        /// messages.
        /// </summary>
        private const string DeployScript = "Invoke-GeminiDeploy.ps1";

        private readonly ILogger<InstallOnlineAdapter> logger;
        private readonly InstallOnlineSettings settings;
        private readonly IDownloadAdapter downloadAdapter;
        private readonly IInstallPackageAdapter installPackageAdapter;
        private readonly IProcessMgr processMgr;
        /// <summary>
        /// Used only by GetNextVersion; its timeout comes from settings.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly Environment.Constants constants = new Environment.Constants();

        /// <summary>
        /// Overwritten by GetNextVersion's failures and by every Error-level LogEvent, so it holds
        /// the most recent failure. It is never cleared after success.
        /// </summary>
        public string Error { get; set; }

        public InstallOnlineEvent InstallOnlineEvent { get; set; }

        public InstallOnlineAdapter(ILogger<InstallOnlineAdapter> logger,
            IOptions<InstallOnlineSettings> options,
            IDownloadAdapter downloadAdapter,
            IInstallPackageAdapter installPackageAdapter,
            IProcessMgr processMgr)
        {
            this.logger = logger;
            this.settings = options.Value;
            this.downloadAdapter = downloadAdapter;
            this.installPackageAdapter = installPackageAdapter;
            this.processMgr = processMgr;
            // When a request exceeds RequestTimeoutSeconds it surfaces as a TaskCanceledException,
            // which GetNextVersion turns into a "timed out" message.
            this.httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(settings.RequestTimeoutSeconds) };
            this.InstallOnlineEvent = new InstallOnlineEvent();
            this.Error = "";
        }

        /// <summary>
        /// Error-level messages also overwrite Error and are shown bold; an exception's message
        /// is appended after ": ".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            // A null message becomes "", so the concatenation below and the event's Message are
            // never null.
            string msg = message ?? "";

            if (ex != null)
            {
                msg += ": " + ex.Message;
                // The logger gets the exception object itself, so the text passed to it is the
                // message without the appended exception text.
                logger.LogError(ex, message);
            }

            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                // Only Error-level events write Error; Fail and the catch in InstallUpdate depend
                // on this to set the failure reason.
                Error = msg;
                format.IsBold = true;
            }

            InstallOnlineEvent.TriggerEvent(new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            });
        }

        /// <summary>
        /// Deploy script output: "##[group]" lines are shown without the marker, other lines only
        /// logged, standard error shown with an "[Error] " prefix (without changing Error).
        /// </summary>
        private void LogOutput(string data, string scriptName, OutputType outputType)
        {
            // The marker must be at the very start of the line: "##[group]Installing" is shown as
            // "Installing".
            const string groupStarted = "##[group]";
            if (outputType == OutputType.Error)
            {
                // Standard-error lines go through TriggerEvent, not LogEvent, so they leave Error
                // unchanged and get no bold formatting.
                TriggerEvent($"[Error] {data}", LogEventType.Error);
            }
            else if (data.StartsWith(groupStarted))
            {
                TriggerEvent(data.Substring(groupStarted.Length), LogEventType.Information);
            }
            else
            {
                // Ordinary output is kept in the event stream with ShowMessageToUser false, so it
                // is logged but not shown.
                TriggerEvent(data, LogEventType.Information, false);
            }
        }

        /// <summary>
        /// Unlike LogEvent, this sets no EventLogFormat and never touches Error.
        /// </summary>
        private void TriggerEvent(string msg, LogEventType logEventType, bool showMessageToUser = true)
        {
            InstallOnlineEvent.TriggerEvent(new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                ShowMessageToUser = showMessageToUser
            });
        }

        /// <summary>
        /// Trailing slashes are removed so that "{SetupUri}/{file}" has exactly one separator:
        /// ".../setup/" becomes ".../setup".
        /// </summary>
        private string SetupUri => settings.SetupUri.TrimEnd('/');

        /// <summary>
        /// The Version in the setup server's latest-version file; "" with Error when the server
        /// cannot be reached or names no valid version.
        /// </summary>
        public async Task<string> GetNextVersion()
        {
            string url = $"{SetupUri}/{settings.LatestVersionFile}";
            try
            {
                // GetStringAsync throws on a non-success HTTP status, which lands in the catch
                // below.
                string text = await httpClient.GetStringAsync(url);
                string? version = JsonSerializer.Deserialize<VersionSettings>(text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })?.Version?.Trim();
                // Version.TryParse accepts two to four numeric parts, so "2.1.0" passes while
                // null, "2" and "v2.1" fail.
                if (!Version.TryParse(version, out _))
                {
                    Error = $"The setup server's {url} names no valid Version";
                    return "";
                }
                // The version cannot be null here, because TryParse succeeded on it.
                return version!;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetNextVersion {Url}", url);
                // Malformed JSON also ends up here. Error is set but no event is raised;
                // InstallUpdate raises it through Fail.
                Error = $"The latest version cannot be read from {url}: {(ex is TaskCanceledException ? "the request timed out" : ex.Message)}";
                return "";
            }
        }

        /// <summary>
        /// Downloads the next version's package and installs it: uninstall (skipped on a clean
        /// install), extract over smi_home, install, start. The first failing step ends the
        /// install with its reason.
        /// </summary>
        public async Task<InstallResult> InstallUpdate(bool force, bool quiet)
        {
            LogEvent(LogEventType.Information, $"Begin online install (force: {force}, quiet: {quiet}).");
            try
            {
                // An empty result means GetNextVersion has already set Error; Fail then publishes
                // that text as an Error event.
                string version = await GetNextVersion();
                if (string.IsNullOrEmpty(version))
                {
                    return Fail(Error);
                }
                LogEvent(LogEventType.Information, $"The setup server names version {version}.");

                // {0} is SetupUri and {1} the version. For example, the format
                // "{0}/packages/{1}.zip" with version 2.1.0 ends in "/packages/2.1.0.zip".
                string url = string.Format(settings.PackageUrlFormat, SetupUri, version);
                Directory.CreateDirectory(settings.DownloadDirectory);
                // The local name is the last segment of the URL's path, so a query string is
                // dropped: ".../2.1.0.zip?x=1" is saved as "2.1.0.zip". A relative or malformed
                // URL throws from new Uri and is caught below.
                string packageFile = Path.Combine(settings.DownloadDirectory, Path.GetFileName(new Uri(url).AbsolutePath));
                if (!await downloadAdapter.DownloadFile(url, packageFile))
                {
                    return Fail(downloadAdapter.Error);
                }

                // Checked before anything is uninstalled, so a bad download leaves the installed
                // software as it was.
                string? packageVersion = installPackageAdapter.GetPackageVersion(packageFile);
                if (packageVersion == null)
                {
                    return Fail(installPackageAdapter.Error);
                }
                // A version mismatch only raises a warning; the install continues with the
                // downloaded package.
                if (packageVersion != version)
                {
                    LogEvent(LogEventType.Warning, $"The downloaded package holds version {packageVersion}, not {version}.");
                }

                // The same path is used before and after extraction, so install and start run
                // whatever script the extraction left at this path.
                string script = Path.Combine(constants.SmiHomeDirectory, "scripts", DeployScript);
                bool cleanInstall = !File.Exists(Path.Combine(constants.SmiHomeDirectory, "VersionSettings.json"));
                if (!cleanInstall)
                {
                    // Uninstall gets 180000 ms (3 minutes), and exit code 1060 counts as success
                    // alongside 0.
                    string? failure = await RunDeployScript(script, "uninstall", 180000, 1060);
                    if (failure != null)
                    {
                        return Fail(failure);
                    }
                }

                // Runs only after the uninstall has succeeded. A failure here returns at once,
                // without running install.
                if (!installPackageAdapter.ExtractPackage(packageFile))
                {
                    return Fail(installPackageAdapter.Error);
                }

                // Install runs before start, each with 720000 ms (12 minutes) and 1073 accepted as
                // success; if install fails, start is never run.
                foreach (string action in new[] { "install", "start" })
                {
                    string? failure = await RunDeployScript(script, action, 720000, 1073);
                    if (failure != null)
                    {
                        return Fail(failure);
                    }
                }

                LogEvent(LogEventType.Information, $"Version {version} installed.");
                return new InstallResult { Result = true };
            }
            catch (Exception ex)
            {
                // Logging at Error level sets Error to "Online install failed: <exception
                // message>", which becomes the failure reason.
                LogEvent(LogEventType.Error, "Online install failed", ex);
                return new InstallResult { Result = false, FailureReason = Error };
            }
            finally
            {
                // Runs after every return, including those through Fail, so "End online install."
                // is always the last event.
                LogEvent(LogEventType.Information, "End online install.");
            }
        }

        /// <summary>
        /// Runs the deploy script with -action action; exit code 0 or okExitCode succeeds (null),
        /// any other gives the failure reason.
        /// </summary>
        private async Task<string?> RunDeployScript(string script, string action, int timeoutMs, int okExitCode)
        {
            LogEvent(LogEventType.Information, $"Running {DeployScript} -action {action}");
            // LogOutput receives each line the script writes, as it is written.
            var result = await processMgr.ExecutePowerShellScript(script, $"-action {action}", timeoutMs, LogOutput);
            if (result.ExitCode == 0 || result.ExitCode == okExitCode)
            {
                return null;
            }
            // Trim drops the trailing space when Output is empty. For example, exit code 5 with no
            // output gives "Invoke-GeminiDeploy.ps1 -action install failed with exit code 5."
            return $"{DeployScript} -action {action} failed with exit code {result.ExitCode}. {result.Output}".Trim();
        }

        /// <summary>
        /// Publishes the reason as an Error event, which also sets Error, and returns a failed
        /// result carrying the same text.
        /// </summary>
        private InstallResult Fail(string reason)
        {
            LogEvent(LogEventType.Error, reason);
            return new InstallResult { Result = false, FailureReason = reason };
        }
    }
}
