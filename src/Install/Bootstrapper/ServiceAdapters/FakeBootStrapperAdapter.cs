/*
 * Runs the bootstrapper's steps as a simulation that changes nothing on the machine. Every step
 * method passes its step name, fail flag and messages to Simulate, which raises the name as an
 * Initialization event, waits, raises the messages as Information events and then returns a
 * success or failure InstallResult. The fail flags come from the GeneralSettings object captured
 * in the constructor; PreInstallation, ApplyUpdates and PostInstallation are the only steps that
 * can fail, and the browser and service steps always succeed. GetLatestVersion does not return a
 * failure result: it throws instead. Error keeps the message of the last simulated failure, and no
 * success clears it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Install;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Events;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.ServiceAdapters
{
    /// <summary>
    /// Simulates every bootstrapper step without touching the machine: each step waits
    /// FakeDelayMilliseconds, raises the events the real adapter raises and succeeds, unless the
    /// matching UseFakeFail flag (or FakeNetworkDisconnected for the latest version) says it fails.
    /// </summary>
    public class FakeBootStrapperAdapter : IBootStrapperAdapter
    {
        /// <summary>
        /// Each simulated failure overwrites this and successes leave it alone, so after a later
        /// success it can still show an earlier step's failure.
        /// </summary>
        public string? Error { get; set; }
        /// <summary>
        /// Created once in the constructor; TriggerEvent sends every message through whichever
        /// instance this property holds at the time of the call.
        /// </summary>
        public BootstrapperEvent BootstrapperEvent { get; set; }

        private readonly ILogger<FakeBootStrapperAdapter> _logger;
        private readonly GeneralSettings generalSettings;

        public FakeBootStrapperAdapter(ILogger<FakeBootStrapperAdapter> logger, IOptions<GeneralSettings> generalSettings)
        {
            _logger = logger;
            // The settings object is captured once, and the delay and fail flags are read from it
            // on each call.
            this.generalSettings = generalSettings.Value;
            BootstrapperEvent = new BootstrapperEvent();
        }

        public void TriggerEvent(string msg, LogEventType logEventType)
        {
            // Only the type and the text are set; no bold format is applied, not even to Error
            // messages.
            DoWorkState args = new DoWorkState { LogEventType = logEventType, Message = msg };
            BootstrapperEvent.TriggerEvent(args);
        }

        /// <summary>
        /// Raises the step's events after the simulated delay and returns the step's result.
        /// </summary>
        private async Task<InstallResult> Simulate(string step, bool fail, params string[] events)
        {
            // The step name is raised before the delay, so listeners see the step begin before the
            // wait.
            TriggerEvent(step, LogEventType.Initialization);
            // Zero finishes at once, -1 waits forever, and lower values make Task.Delay throw.
            await Task.Delay(generalSettings.FakeDelayMilliseconds);
            // Messages are raised in the order given and all before the outcome; a step with none
            // raises nothing here.
            foreach (string message in events)
            {
                TriggerEvent(message, LogEventType.Information);
            }
            if (fail)
            {
                // For example, a PostInstallation failure gives "Simulated failure: Performing
                // post installation steps".
                Error = $"Simulated failure: {step}";
                TriggerEvent(Error, LogEventType.Error);
                _logger.LogWarning(Error);
                // FailureReason repeats Error, so callers can read the reason from either one.
                return new InstallResult { Result = false, FailureReason = Error };
            }
            // Success carries an empty FailureReason, not null.
            return new InstallResult { Result = true, FailureReason = "" };
        }

        public async Task<SoftwareVersion> GetLatestVersion(string updateType = "")
        {
            // The delay comes before both checks, so a simulated failure arrives only after the
            // full wait.
            await Task.Delay(generalSettings.FakeDelayMilliseconds);
            // FakeNetworkDisconnected is checked first, so when both flags are set the network
            // message wins.
            if (generalSettings.FakeNetworkDisconnected)
            {
                Error = "Simulated network disconnected";
                throw new Exception(Error);
            }
            if (generalSettings.UseFakeFailGetLatestVersion)
            {
                Error = "Simulated failure getting the latest version";
                throw new Exception(Error);
            }
            // Name and Description are fixed; ReleaseDate is the current UTC time, so every call
            // returns a new value.
            return new SoftwareVersion
            {
                Name = "CosMx",
                Version = generalSettings.FakeLatestVersion,
                ReleaseDate = DateTime.UtcNow,
                Description = "CosMx Instrument Software",
            };
        }

        /// <summary>
        /// The four check messages are raised before the outcome, even when the step then fails.
        /// </summary>
        public Task<InstallResult> PreInstallation(string serialNumber, UpgradeMode mode = UpgradeMode.Online)
        {
            return Simulate("Performing pre installation steps", generalSettings.UseFakeFailPreInstallation,
                "Checking for sufficient disk space", "Confirming network communication",
                "Confirming environment is production", "Confirming device serial number");
        }

        /// <summary>
        /// Never fails, because the fail argument is the constant false; the same holds for
        /// StopCosMx, StartCosMx and OpenBrowser.
        /// </summary>
        public Task<InstallResult> CloseBrowser()
        {
            return Simulate("Closing browser", false);
        }

        public Task<InstallResult> StopCosMx()
        {
            return Simulate("Stopping CosMx Services", false);
        }

        /// <summary>
        /// UseFakeLocalApplyUpdates simulates a local package's steps whatever mode is asked for.
        /// </summary>
        public Task<InstallResult> ApplyUpdates(string version, string updateType = "", UpgradeMode mode = UpgradeMode.Online, string localPackageFile = "")
        {
            // Setting the flag replaces the requested mode, so an Online request still produces
            // the package messages.
            if (generalSettings.UseFakeLocalApplyUpdates)
            {
                mode = UpgradeMode.Package;
            }
            // Example: version "2.0" in Online mode with the flag off raises "Downloading version
            // 2.0" and then "Installing".
            string[] events = mode == UpgradeMode.Package
                ? new[] { "Uninstalling", "Extracting package", "Installing", "Starting" }
                : new[] { $"Downloading version {version}", "Installing" };
            // The label includes the enum name, for example "Applying Package updates".
            return Simulate($"Applying {mode} updates", generalSettings.UseFakeFailApplyUpdates, events);
        }

        public Task<InstallResult> PostInstallation(string serialNumber, bool enableTelemetry)
        {
            // Raises only the step name and, on failure, the error; there are no per-step
            // messages.
            return Simulate("Performing post installation steps", generalSettings.UseFakeFailPostInstallation);
        }

        public Task<InstallResult> StartCosMx()
        {
            return Simulate("Starting CosMx Services", false);
        }

        public Task<InstallResult> OpenBrowser()
        {
            return Simulate("Opening browser", false);
        }
    }
}
