/*
 * Drives an instrument software upgrade: pre-install checks and backups, then the online or
 * package update, then post-install configuration, with service stop/start and browser control
 * around them. Injected adapters do the real work; the adapter reads each adapter's result and, on
 * failure, that adapter's Error text, and copies it into an InstallResult. Progress goes to
 * listeners through TriggerEvent and BootstrapperEvent. Settings are unwrapped once in the
 * constructor, and the constructor also decides whether this is a clean install, which gates many
 * pre-install steps. The class enforces no call order between its public methods. Most of them
 * catch exceptions and report failure in the result, while GetLatestVersion logs and rethrows.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Install;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Common.ProcessManager.Models;
using TalviTo.SMI.Common.ServiceAdapters.GatherLogs;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate;
using TalviTo.SMI.Common.ServiceAdapters.OnlineInstall;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Tools.Common.ServiceAdapters;
using TalviTo.SMI.Tools.Common.ServiceAdapters.BatchAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;
using TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.DiskSpaceServiceAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Events;
using TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.LocalConfigDependencyAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.StateServiceAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter;
using TalviTo.SMI.Tools.Common.ServiceClients.AppState;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace TalviTo.SMI.Install.Bootstrapper.ServiceAdapters
{
    /// <summary>
    /// Each public step returns an InstallResult whose Result is false and whose FailureReason
    /// holds the first blocking error, so callers can stop the upgrade at that step.
    /// </summary>
    public class BootStrapperAdapter : IBootStrapperAdapter
    {
        public string Error { get; set; }
        /// <summary>
        /// Listeners subscribe here; TriggerEvent raises every progress and error message through
        /// this object, which the constructor creates.
        /// </summary>
        public BootstrapperEvent BootstrapperEvent { get; set; }
        /// <summary>
        /// Supplies the home directory under which ApplyUpdates finds the deploy script in its
        /// scripts folder.
        /// </summary>
        private Common.Environment.Constants EnvironmentConstants = new Common.Environment.Constants();

        private ILogger<BootStrapperAdapter> _logger;

        readonly IStateServiceAdapter _stateServiceAdapter = null;
        readonly IGatherLogsAdapter _gatherLogsAdapter = null;
        readonly ISystemInformation _systemInformation = null;
        readonly IChangeSerialNumberAdapter _changeSerialNumberAdapter = null;
        readonly ITelemetryServiceAdapter _telemetryServiceAdapter = null;
        readonly IBatchAdapter _batchAdapter = null;
        readonly ILocalConfigDependencyAdapter _localConfigAdapter = null;
        readonly IWindowsServiceAdapter _windowsServiceAdapter = null;
        readonly IDatabaseAdapter _databaseAdapter = null;
        readonly IMigrateAtoMxConnectionAdapter _migrateAtoMxConnectionAdapter = null;
        readonly IChromePathFinderAdapter _chromePathFinderAdapter = null;
        readonly IInstallPackageAdapter _installPackageAdapter = null;
        readonly IInstallOnlineAdapter _installOnlineAdapter = null;
        readonly IDiskSpaceServiceAdapter _diskSpaceAdapter = null;
        readonly IFirmwareUpdateAdapter _firmwareUpdateAdapter = null;
        readonly INVidiaUpdateAdapter _nvidiaUpdateAdapter = null;
        readonly IAppStateEnumVersion _appStateEnumVersion = null;
        readonly IProcessMgr _processMgr = null;
        /// <summary>
        /// Settings objects are taken from IOptions once in the constructor, so changes made after
        /// construction are not seen by this instance.
        /// </summary>
        private readonly RootSettings rootSettings = null;
        private readonly GeneralSettings generalSettings = null;
        private readonly PreInstallSettings preInstallSettings = null;
        private readonly PostInstallSettings postInstallSettings = null;
        private readonly ConnectionSettings connectionSettings = null;
        private readonly AtoMxConnectionSettings atoMxConnectionSettings = null;
        private readonly LocalConfigDependencySettings localConfigDependencySettings = null;
        private readonly DiskSpaceSettings diskSpaceSettings = null;

        bool _isCleanInstall = false;

        /// <summary>
        /// Service descriptors picked by key from the services settings; each holds the display
        /// name and Windows service name used for start, stop, health and idle checks.
        /// </summary>
        private SMIWindowsService _cgsService = null;
        private SMIWindowsService _idsService = null;
        private SMIWindowsService _adsService = null;
        private SMIWindowsService _hdsService = null;
        private SMIWindowsService _sysService = null;
        private SMIWindowsService _telService = null;
        private SMIWindowsService _postgresService = null;
        private SMIServicesSettings _servicesSettings;

        /// <summary>
        /// All dependencies come from the container; the constructor only copies them and computes
        /// the clean-install flag, so that flag reflects the state at construction time, not at
        /// each call.
        /// </summary>
        public BootStrapperAdapter(ILogger<BootStrapperAdapter> logger,
          IStateServiceAdapter stateServiceAdapter,
          IGatherLogsAdapter gatherLogsAdapter,
          ISystemInformation systemInformation,
          IChangeSerialNumberAdapter changeSerialNumberAdapter,
          ITelemetryServiceAdapter telemetryServiceAdapter,
          IBatchAdapter batchAdapter,
          ILocalConfigDependencyAdapter localConfigAdapter,
          IWindowsServiceAdapter windowsServiceAdapter,
          IDatabaseAdapter databaseAdapter,
          IMigrateAtoMxConnectionAdapter migrateAtoMxConnectionAdapter,
          IChromePathFinderAdapter chromePathFinderAdapter,
          IInstallPackageAdapter installPackageAdapter,
          IInstallOnlineAdapter installOnlineAdapter,
          IDiskSpaceServiceAdapter diskSpaceAdapter,
          IFirmwareUpdateAdapter firmwareUpdateAdapter,
          INVidiaUpdateAdapter nvidiaUpdateAdapter,
          IAppStateEnumVersion appStateEnumVersion,
          IProcessMgr processMgr,
        IOptions<RootSettings> rootSettings,
        IOptions<GeneralSettings> generalSettings,
        IOptions<PreInstallSettings> preInstallSettings,
        IOptions<PostInstallSettings> postInstallSettings,
        IOptions<SMIServicesSettings> smiServiceSettings,
        IOptions<ConnectionSettings> connectionSettings,
        IOptions<AtoMxConnectionSettings> atoMxConnectionSettings,
        IOptions<LocalConfigDependencySettings> localConfigDependencySettings,
        IOptions<DiskSpaceSettings> diskSpaceSettings)
        {
            _logger = logger;
            _stateServiceAdapter = stateServiceAdapter;
            _gatherLogsAdapter = gatherLogsAdapter;
            _systemInformation = systemInformation;
            _changeSerialNumberAdapter = changeSerialNumberAdapter;
            _telemetryServiceAdapter = telemetryServiceAdapter;
            _batchAdapter = batchAdapter;
            _localConfigAdapter = localConfigAdapter;
            _windowsServiceAdapter = windowsServiceAdapter;
            _databaseAdapter = databaseAdapter;
            _migrateAtoMxConnectionAdapter = migrateAtoMxConnectionAdapter;
            _chromePathFinderAdapter = chromePathFinderAdapter;
            _installPackageAdapter = installPackageAdapter;
            _installOnlineAdapter = installOnlineAdapter;
            _diskSpaceAdapter = diskSpaceAdapter;
            _firmwareUpdateAdapter = firmwareUpdateAdapter;
            _nvidiaUpdateAdapter = nvidiaUpdateAdapter;
            _appStateEnumVersion = appStateEnumVersion;
            _processMgr = processMgr;
            this.rootSettings = rootSettings.Value;
            this.generalSettings = generalSettings.Value;
            this.preInstallSettings = preInstallSettings.Value;
            this.postInstallSettings = postInstallSettings.Value;
            this.connectionSettings = connectionSettings.Value;
            this.atoMxConnectionSettings = atoMxConnectionSettings.Value;
            this.localConfigDependencySettings = localConfigDependencySettings.Value;
            this.diskSpaceSettings = diskSpaceSettings.Value;
            _servicesSettings = smiServiceSettings.Value;

            // FirstOrDefault on a missing key yields a default pair whose Value is null, so an
            // absent entry leaves the matching field null, and any later step that uses it throws
            // inside that step's try block.
            _cgsService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "CGS").Value;
            _idsService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "Identity").Value;
            _adsService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "Application").Value;
            _hdsService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "Hardware").Value;
            _telService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "Telemetry").Value;
            _sysService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "System").Value;
            _postgresService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "Postgres").Value;

            BootstrapperEvent = new BootstrapperEvent();

            _isCleanInstall = _systemInformation.GetCosMxVersion(null).CompareTo("0.0.0.0") == 0;
        }

        /// <summary>
        /// Wraps the message and its severity in a DoWorkState and passes it to BootstrapperEvent,
        /// so every progress line follows the same path to listeners.
        /// </summary>
        public void TriggerEvent(string msg, LogEventType logEventType)
        {
            DoWorkState args = new DoWorkState { LogEventType = logEventType, Message = msg };
            BootstrapperEvent.TriggerEvent(args);
        }

        /// <summary>
        /// Builds a SoftwareVersion with fixed name and description and the current UTC time as
        /// release date, then fills in only the version string obtained from the online install
        /// adapter.
        /// </summary>
        public async Task<SoftwareVersion> GetLatestVersion(String updateType = "")
        {
            // override version to CosMX since this will always be the application we are working with
            var versionInfo = new SoftwareVersion();
            versionInfo.Name = "CosMx";
            versionInfo.ReleaseDate = DateTime.UtcNow;
            versionInfo.Description = "CosMx Instrument Software";
            try
            {
                // A null or empty version counts as failure; the adapter's Error text becomes the
                // message of the thrown exception.
                var version = await _installOnlineAdapter.GetNextVersion();
                if (!string.IsNullOrEmpty(version))
                {
                    versionInfo.Version = version;
                    return versionInfo;
                }
                throw new Exception(_installOnlineAdapter.Error);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception GetLatestVersion");
                // The exception is logged here and rethrown unchanged, so callers must handle it;
                // unlike the install steps, no InstallResult is returned on failure.
                throw;
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns at the first blocking failure, so later
        /// checks and backups never run after an earlier check fails. Each step is switched by its
        /// own setting; a skipped step only emits an information event. Any exception is caught and
        /// returned as a failed result carrying the exception message.
        /// </summary>
        public async Task<InstallResult> PreInstallation(string serialNumber, UpgradeMode mode = UpgradeMode.Online)
        {
            TriggerEvent("Performing pre installation steps", LogEventType.Initialization);
            var installResult = new InstallResult { Result = true };
            try
            {
                // The disk check runs even on a clean install; low space is judged against the
                // configured percentage for the install drive.
                if (preInstallSettings.CheckDiskSpace)
                {
                    TriggerEvent("Checking for sufficient disk space", LogEventType.Information);
                    if (_diskSpaceAdapter.IsDiskSpaceLow(preInstallSettings.InstallDrive, diskSpaceSettings.AlertLowDiskSpacePercent))
                    {
                        var message = preInstallSettings.InstallDrive + " drive does not have sufficient space for upgrade. Please clear up space and try again.";
                        return new InstallResult { Result = false, FailureReason = message };
                    }
                }
                else
                {
                    TriggerEvent("Skipping disk space check", LogEventType.Information);
                }

                // The network probe runs only in online mode; a package upgrade needs no download,
                // so it always takes the skip branch.
                if (preInstallSettings.CheckNetworkCommunication && mode == UpgradeMode.Online)
                {
                    TriggerEvent("Confirming network communication", LogEventType.Information);
                    if (!await _windowsServiceAdapter.CheckNetworkCommunication(generalSettings.DefaultSetupUri))
                    {
                        var message = _windowsServiceAdapter.Error + " Please check the network connection and try again.";
                        return new InstallResult { Result = false, FailureReason = message };
                    }
                }
                else
                {
                    TriggerEvent("Skipping network communication check", LogEventType.Information);
                }

                // On a clean install there are no services to check yet, so this block is skipped.
                if (preInstallSettings.EnsureServicesRunning && !_isCleanInstall)
                {
                    // The database service is started first, because the services checked after it
                    // depend on it; a start failure ends the method before any health check.
                    var smiService = _postgresService;
                    TriggerEvent($"Ensuring {smiService.Name} service is running and healthy", LogEventType.Information);
                    if (!_windowsServiceAdapter.StartService(smiService.WindowsServiceName))
                    {
                        TriggerEvent(_windowsServiceAdapter.Error, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = _windowsServiceAdapter.Error };
                    }
                    TriggerEvent($"{smiService.Name} service is running and healthy", LogEventType.Information);

                    // Identity is only health-checked, while the application service below must
                    // also be idle, so no upgrade proceeds while it is busy.
                    smiService = _idsService;
                    if (!await _windowsServiceAdapter.EnsureServiceHealth(smiService))
                    {
                        TriggerEvent(_windowsServiceAdapter.Error, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = _windowsServiceAdapter.Error };
                    }
                    smiService = _adsService;
                    if (!await _windowsServiceAdapter.EnsureServiceHealth(smiService))
                    {
                        TriggerEvent(_windowsServiceAdapter.Error, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = _windowsServiceAdapter.Error };
                    }
                    if (!await _stateServiceAdapter.EnsureServiceIdle(smiService))
                    {
                        TriggerEvent(_stateServiceAdapter.Error, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = _stateServiceAdapter.Error };
                    }
                    // The hardware service checks are an extra opt-in inside the service block;
                    // they run only when both settings are on and this is not a clean install.
                    if (preInstallSettings.EnsureHardwareServiceRunning)
                    {
                        smiService = _hdsService;
                        if (!await _windowsServiceAdapter.EnsureServiceHealth(smiService))
                        {
                            TriggerEvent(_windowsServiceAdapter.Error, LogEventType.Error);
                            return new InstallResult { Result = false, FailureReason = _windowsServiceAdapter.Error };
                        }
                        if (!await _stateServiceAdapter.EnsureServiceIdle(smiService))
                        {
                            TriggerEvent(_stateServiceAdapter.Error, LogEventType.Error);
                            return new InstallResult { Result = false, FailureReason = _stateServiceAdapter.Error };
                        }
                    }
                }
                else
                {
                    TriggerEvent("Skipping ensure services are running check", LogEventType.Information);
                }

                // The flag passed in decides whether hardware idleness is part of the overall idle
                // test.
                if (preInstallSettings.CheckIdleState && !_isCleanInstall)
                {
                    if (!await _stateServiceAdapter.IsCosMxIdle(preInstallSettings.CheckHardwareIdleState))
                    {
                        TriggerEvent(_stateServiceAdapter.Error, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = _stateServiceAdapter.Error };
                    }
                }
                else
                {
                    TriggerEvent("Skipping instrument idle check", LogEventType.Information);
                }
                if (preInstallSettings.BatchCompleteness && !_isCleanInstall)
                {
                    // A failure here returns without raising an error event; only the
                    // FailureReason carries the batch adapter's message.
                    if (!await _batchAdapter.AreBatchesComplete())
                    {
                        return new InstallResult { Result = false, FailureReason = _batchAdapter.Error };
                    }
                }
                // Configuration and database backups are keyed by the serial number and happen
                // before any uninstall, so a failure here stops the upgrade while the old install
                // is still intact.
                if (preInstallSettings.BackupConfiguration && !_isCleanInstall)
                {
                    if (!await _gatherLogsAdapter.BackupConfiguration(preInstallSettings.BackupConfigurationDestination, serialNumber))
                    {
                        TriggerEvent(_gatherLogsAdapter.Error, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = _gatherLogsAdapter.Error };
                    }
                }
                else
                {
                    TriggerEvent("Skipping configuration backup step", LogEventType.Information);
                }

                if (preInstallSettings.BackupDatabase && !_isCleanInstall)
                {
                    if (!await _databaseAdapter.BackupDatabase(serialNumber))
                    {
                        TriggerEvent(_databaseAdapter.Error, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = _databaseAdapter.Error };
                    }
                }
                else
                {
                    TriggerEvent("Skipping database backup step", LogEventType.Information);
                }

                // Both environments are compared with the expected value as exact strings; a
                // mismatch in either one fails, and the first message names which source was
                // wrong.
                if (preInstallSettings.CheckEnvironmentState && !_isCleanInstall)
                {
                    TriggerEvent("Confirming environment is production", LogEventType.Information);
                    string idsEnvironment = _systemInformation.GetServiceEnviroment("Identity");
                    string atoMxEnvironment = _systemInformation.GetAtoMxEnvironment();
                    if (idsEnvironment != preInstallSettings.ExpectedEnvironment)
                    {
                        var message = $"Invalid CosMx service environment '{idsEnvironment}'";
                        TriggerEvent(message, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = message };
                    }
                    if (atoMxEnvironment != preInstallSettings.ExpectedEnvironment)
                    {
                        var message = $"Invalid AtoMx instrument settings environment '{atoMxEnvironment}'";
                        TriggerEvent(message, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = message };
                    }
                }
                else
                {
                    TriggerEvent("Skipping confirm environment check", LogEventType.Information);
                }

                // The serial number check runs even on a clean install; the adapter's Error
                // explains the mismatch.
                if (preInstallSettings.CheckDeviceSerialNumber)
                {
                    TriggerEvent("Confirming device serial number", LogEventType.Information);
                    if (!_changeSerialNumberAdapter.IsMatch(serialNumber))
                    {
                        var message = _changeSerialNumberAdapter.Error;
                        TriggerEvent(message, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = message };
                    }
                }
                else
                {
                    TriggerEvent("Skipping device serial number check", LogEventType.Information);
                }

                // The tray configuration cleanup runs before the distortion correction check, and
                // its own outcome does not affect the result.
                if (preInstallSettings.CheckLocalConfigDependency)
                {
                    TriggerEvent("Confirming local config dependency", LogEventType.Information);

                    // Clean up old tray configurations.
                    TriggerEvent("Cleaning up old TrayConfigurations.", LogEventType.Information);
                    await _localConfigAdapter.HandleTrayConfigurations();

                    TriggerEvent("Confirming distortion correction", LogEventType.Information);
                    if (!await _localConfigAdapter.IsDistortionCorrectionInPlace())
                    {
                        // When the correction files are missing, an archived result is searched
                        // for; only a null or empty path fails the pre-install, otherwise the
                        // archive is restored.
                        string archivedResultFile = await _localConfigAdapter.LocateArchivedDistortionCorrectionResult();
                        if (string.IsNullOrEmpty(archivedResultFile))
                        {
                            var message = "Distortion correction files are not in place and no archived result can be found.";
                            TriggerEvent(message, LogEventType.Error);
                            return new InstallResult { Result = false, FailureReason = message };
                        }
                        // The restore's outcome is awaited but not checked, so a failed restore
                        // still lets the pre-install succeed.
                        await _localConfigAdapter.RestoreArchivedDistortionCorrectionResult(archivedResultFile);
                    }
                }

                if (preInstallSettings.DeletePreviousInstalls && !_isCleanInstall)
                {
                    TriggerEvent("Delete previous installs", LogEventType.Information);
                    // Deleting old installs is best-effort: a failure is reported as an error
                    // event but does not fail the pre-install.
                    if (!await _gatherLogsAdapter.DeletePreviousInstalls())
                    {
                        TriggerEvent(_gatherLogsAdapter.Error, LogEventType.Error);
                    }
                }
                else
                {
                    TriggerEvent("Skipping delete previous installs", LogEventType.Information);
                }

                // Reaching here means every enabled check passed; FailureReason is set to empty
                // rather than left null.
                return new InstallResult { Result = true, FailureReason = "" };
            }
            catch (Exception e)
            {
                installResult.Result = false;
                installResult.FailureReason = e.Message;
                _logger.LogError(e, "Exception PreInstallation");
            }
            return installResult;
        }
        /// <summary>
        /// Post-install steps run in sequence; only a telemetry opt-in or opt-out failure returns
        /// early. The other steps report their errors as events and carry on, and an exception from
        /// any step is caught and turned into a failed result.
        /// </summary>
        public async Task<InstallResult> PostInstallation(string serialNumber, bool enableTelemetry)
        {
            TriggerEvent("Performing post installation steps", LogEventType.Initialization);
            var installResult = new InstallResult { Result = true };
            try
            {
                if (postInstallSettings.ApplyTrayScanAreaConfigurationFile)
                {

                    // The configuration file is looked up beside the entry executable (the
                    // application's base folder; a host without an entry assembly, such as a test
                    // runner, has none), joined with a Windows backslash separator.
                    var trayScanAreaConfigurationFile = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)
                                                        + "\\"
                                                        + localConfigDependencySettings.TrayScanAreaConfigurationFile;
                    // A failure to apply the tray scan area file is only reported; the remaining
                    // post-install steps still run.
                    if (!await _localConfigAdapter.HandleTrayScanAreaConfigurationFile(trayScanAreaConfigurationFile))
                    {
                        TriggerEvent(_localConfigAdapter.Error, LogEventType.Error);
                    }
                }
                // enableTelemetry selects opt-in or opt-out; either call returns a process result,
                // and a non-zero exit code fails the post-install with the process output as the
                // reason.
                if (postInstallSettings.HealthMonitorOptInOutExecute)
                {
                    var telemetryResult = new ProcessResult { Completed = true, ExitCode = 0 };
                    if (enableTelemetry)
                    {
                        telemetryResult = await _telemetryServiceAdapter.TelemetryOptIn();
                    }
                    else
                    {
                        telemetryResult = await _telemetryServiceAdapter.TelemetryOptOut();
                    }
                    if (telemetryResult.ExitCode != 0)
                    {
                        TriggerEvent(telemetryResult.Output, LogEventType.Error);
                        return new InstallResult { Result = false, FailureReason = telemetryResult.Output };
                    }
                }

                // A migration failure is reported as an error event only.
                if (postInstallSettings.AtoMxConnectionSettingsMigrate)
                {
                    if (!await _migrateAtoMxConnectionAdapter.Migrate())
                    {
                        TriggerEvent(_migrateAtoMxConnectionAdapter.Error, LogEventType.Error);
                    }
                }
                // The CGS service is stopped around index creation and started again afterwards
                // whether or not the indexes were created; neither stop nor start result is
                // checked.
                if (postInstallSettings.CreateCgsDatabaseIndexes)
                {
                    TriggerEvent("Stopping CGS service", LogEventType.Information);
                    _windowsServiceAdapter.StopService(_cgsService.WindowsServiceName);

                    if (!await _databaseAdapter.CreateCgsIndexes(connectionSettings.SqlLiteConnection))
                    {
                        TriggerEvent(_databaseAdapter.Error, LogEventType.Error);
                    }
                    TriggerEvent("Starting CGS service", LogEventType.Information);
                    _windowsServiceAdapter.StartService(_cgsService.WindowsServiceName);
                }
                // The firmware and driver updates return nothing that is inspected here; only an
                // exception from them fails the post-install, through the catch below.
                if (postInstallSettings.UpdateSMIBoardFirmware)
                {
                    await _firmwareUpdateAdapter.UpdateControlBoardFirmware();
                }
                if (postInstallSettings.UpdateNvidiaRTXDrivers)
                {
                    await _nvidiaUpdateAdapter.NVidiaUpdateWorkflow();
                }
                return new InstallResult { Result = true, FailureReason = "" };
            }
            catch (Exception e)
            {
                installResult.Result = false;
                installResult.FailureReason = e.Message;
                _logger.LogError(e, "Exception PostInstallation");
            }
            return installResult;
        }

        /// <summary>
        /// When UseFakeStopServices is set, no service is touched and success is returned at once.
        /// </summary>
        public async Task<InstallResult> StopCosMx()
        {
            TriggerEvent("Stopping CosMx Services", LogEventType.Initialization);
            var result = new InstallResult { Result = true };
            // Stopping goes through one toggle call for all services; a false result copies the
            // service adapter's Error into FailureReason.
            if (!generalSettings.UseFakeStopServices)
            {
                try
                {
                    var serviceControl = new ServiceControl { Mode = ServiceMode.Stop };
                    result.Result = _windowsServiceAdapter.ToggleCosMxServices(serviceControl);
                    if (!result.Result)
                    {
                        result.FailureReason = _windowsServiceAdapter.Error;
                    }
                    // Hardware driver cleanup runs even when the toggle reported failure.
                    await _windowsServiceAdapter.CleanupHardwareDriverServices();
                }
                catch (Exception e)
                {
                    // An exception marks failure and is logged, but FailureReason is left as it
                    // was.
                    result.Result = false;
                    _logger.LogError(e, "Exception StopCosMx");
                }
            }
            return result;
        }
        /// <summary>
        /// Runs synchronously on a thread-pool task and blocks on each idle check's Result. When
        /// UseFakeStartServices is set, success is returned without starting anything.
        /// </summary>
        public Task<InstallResult> StartCosMx()
        {
            return Task.Run(() =>
            {
                TriggerEvent("Starting CosMx Services", LogEventType.Initialization);
                var result = new InstallResult { Result = true };
                if (!generalSettings.UseFakeStartServices)
                {
                    try
                    {
                        var serviceControl = new ServiceControl { Mode = ServiceMode.Start };
                        result.Result = _windowsServiceAdapter.ToggleCosMxServices(serviceControl);
                        if (!result.Result)
                        {
                            // A start failure does not stop the method; both idle checks below
                            // still run, and each failure overwrites FailureReason.
                            TriggerEvent(_windowsServiceAdapter.Error, LogEventType.Error);
                            result.FailureReason = _windowsServiceAdapter.Error;
                        }

                        // don't start SMI GUI; this will be handled by a Gemini action
                        // only ensure that the AtoMx backend is running now
                        if (!_stateServiceAdapter.EnsureServiceIdle(_adsService).Result)
                        {
                            result.Result = false;
                            TriggerEvent(_stateServiceAdapter.Error, LogEventType.Error);
                            result.FailureReason = _stateServiceAdapter.Error;
                        }
                        // Because this check runs last, its message wins: if the toggle failed and
                        // the hardware service also is not idle, FailureReason ends up as the
                        // state adapter's error from this check.
                        if (!_stateServiceAdapter.EnsureServiceIdle(_hdsService).Result)
                        {
                            result.Result = false;
                            TriggerEvent(_stateServiceAdapter.Error, LogEventType.Error);
                            result.FailureReason = _stateServiceAdapter.Error;
                        }
                    }
                    catch (Exception e)
                    {
                        result.Result = false;
                        _logger.LogError(e, "Exception StartCosMx");
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Output callback for the deploy script. Information lines starting with the group marker
        /// become progress events with the marker removed, so "##[group]Installing" is shown as
        /// "Installing". Other information lines only reach the log, error lines become events
        /// prefixed with "[Error] ", and any other output type is dropped.
        /// </summary>
        private void LogOutput(string data, string scriptName, OutputType outputType)
        {
            if (outputType == OutputType.Information)
            {
                string groupStarted = "##[group]";
                if (data.StartsWith(groupStarted))
                {
                    TriggerEvent(data.Substring(groupStarted.Length), LogEventType.Information);
                }
                else
                {
                    _logger.LogInformation(data);
                }
            }
            else if (outputType == OutputType.Error)
            {
                TriggerEvent($"[Error] {data}", LogEventType.Error);
            }
        }

        /// <summary>
        /// Runs on a thread-pool task and blocks on the work inside it. Online mode hands the whole
        /// update to the online install adapter. Package mode runs uninstall, extract, install and
        /// start in order, each gated on the previous result, so the first failure skips every
        /// later step. Any other mode fails with an unsupported-mode message.
        /// </summary>
        public Task<InstallResult> ApplyUpdates(string version, string updateType = "", UpgradeMode mode = UpgradeMode.Online, string localPackageFile = "")
        {
            return Task.Run(() =>
            {
                TriggerEvent($"Applying {mode} updates", LogEventType.Initialization);
                var installResult = new InstallResult();
                installResult.Result = true;
                try
                {
                    if (mode == UpgradeMode.Online)
                    {
                        // The online adapter's result replaces the local result entirely,
                        // including its FailureReason.
                        installResult = _installOnlineAdapter.InstallUpdate(rootSettings.Force, rootSettings.Quiet).Result;
                    }
                    else if (mode == UpgradeMode.Package)
                    {
                        // install mode
                        if (!_isCleanInstall)
                        {
                            // uninstall
                            string scriptPath = Path.Combine(EnvironmentConstants.SmiHomeDirectory, "scripts", "Invoke-GeminiDeploy.ps1");
                            // The uninstall is given 180000 for its limit, a quarter of the 720000
                            // passed to the install and start runs.
                            var uninstallTask = _processMgr.ExecutePowerShellScript(
                                scriptPath,
                                "-action uninstall",
                                180000, LogOutput);
                            // If the script task faults, Wait throws an AggregateException, which
                            // the catch below turns into a failed result carrying that exception's
                            // message.
                            uninstallTask.Wait();
                            // Besides 0, exit code 1060 is also accepted from the uninstall; any
                            // other code fails with the script output as the reason.
                            if (uninstallTask.Result.ExitCode != 0 &&
                                uninstallTask.Result.ExitCode != 1060)
                            {
                                installResult.Result = false;
                                installResult.FailureReason = uninstallTask.Result.Output;
                            }
                        }
                        // After a clean install, or a successful uninstall, the local package file
                        // is extracted, and on failure the package adapter's Error is kept.
                        if (installResult.Result)
                        {
                            // extract the package
                            installResult.Result = _installPackageAdapter.ExtractPackage(localPackageFile);
                            if (!installResult.Result)
                            {
                                installResult.FailureReason = _installPackageAdapter.Error;
                            }
                        }
                        if (installResult.Result)
                        {
                            // install package installer
                            var scriptPath = Path.Combine(EnvironmentConstants.SmiHomeDirectory, "scripts", "Invoke-GeminiDeploy.ps1");
                            var installTask = _processMgr.ExecutePowerShellScript(scriptPath,
                                                                                  "-action install",
                                                                                  720000, LogOutput);
                            installTask.Wait();
                            // The install and start runs accept exit code 1073 as well as 0, a
                            // different extra code from the uninstall.
                            if (installTask.Result.ExitCode != 0 &&
                                installTask.Result.ExitCode != 1073)
                            {
                                installResult.Result = false;
                                installResult.FailureReason = installTask.Result.Output;
                            }
                        }
                        if (installResult.Result)
                        {
                            // start
                            var scriptPath = Path.Combine(EnvironmentConstants.SmiHomeDirectory, "scripts", "Invoke-GeminiDeploy.ps1");
                            var startTask = _processMgr.ExecutePowerShellScript(scriptPath,
                                                                                "-action start",
                                                                                720000, LogOutput);
                            startTask.Wait();
                            if (startTask.Result.ExitCode != 0 &&
                                startTask.Result.ExitCode != 1073)
                            {
                                installResult.Result = false;
                                installResult.FailureReason = startTask.Result.Output;
                            }
                        }
                    }
                    else
                    {
                        // Only Online and Package are handled; any other UpgradeMode value ends
                        // here without running anything.
                        installResult.Result = false;
                        installResult.FailureReason = $"Unsupported install mode {mode}";
                    }
                }
                catch (Exception e)
                {
                    installResult.Result = false;
                    installResult.FailureReason = e.Message;
                    _logger.LogError(e, "Exception ApplyUpdates");
                }
                return installResult;
            });
        }
        /// <summary>
        /// The result mirrors only whether closing the browser succeeded. The cache clear runs
        /// afterwards whatever that outcome, and its own result is ignored. No exception is caught,
        /// so a failure faults the returned task.
        /// </summary>
        public Task<InstallResult> CloseBrowser()
        {
            return Task.Run(async () =>
            {
                _logger.LogInformation("BootStrapperAdapter CloseBrowser requested");
                var result = new InstallResult { Result = true };
                result.Result = await _chromePathFinderAdapter.CloseChrome(false);
                if (preInstallSettings.ClearBrowserCache)
                {
                    await _chromePathFinderAdapter.ClearChromeCache();
                }
                return result;
            });
        }

        /// <summary>
        /// Always reports success, even when LaunchBrowser is off and nothing is opened; the
        /// configured URL is passed through interpolation, so a null URL arrives as an empty
        /// string.
        /// </summary>
        public Task<InstallResult> OpenBrowser()
        {
            return Task.Run(async () =>
            {
                TriggerEvent("Opening browser", LogEventType.Information);
                _logger.LogInformation("BootStrapperAdapter OpenBrowser requested");
                if (generalSettings.LaunchBrowser)
                {
                    await _chromePathFinderAdapter.OpenChrome($"{generalSettings.CosMxUrl}");
                }
                return new InstallResult { Result = true };
            });
        }
    }
}
