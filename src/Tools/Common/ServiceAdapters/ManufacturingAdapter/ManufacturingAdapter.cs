/*
 * Runs a machine's manufacturing setup steps: date and time sync through the registry and a sync
 * tool, disk partitioning through a generated script, network and prerequisite installs through
 * PowerShell scripts, renaming the computer from a serial number, settings and template file
 * setup, firewall rules, asset copying and a final reboot. Each setup step logs a bold Begin
 * message and, in its finally block, an End message through LogEvent, which wraps every message in
 * a DoWorkState raised on BootstrapperEvent. Steps report failure by returning false or null,
 * often with text left in Error. Flags in the manufacturing settings decide whether a step acts,
 * simulates or is skipped. SetComputerNameFromSerial sets ComputerNameChange, which Reboot reads,
 * so the rename must run before Reboot.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Common.ProcessManager.Models;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Events;
using TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter;
using Task = System.Threading.Tasks.Task;
using TalviTo.SMI.Common.ServiceAdapters.GatherLogs;
using TalviTo.SMI.Common.AtoMxAccessManagement;
using TalviTo.SMI.Common.AtoMxCertificateManagement;
using System.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading.Tasks;
using System.Text.Json;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.ManufacturingAdapter
{
    /// <summary>
    /// The injected adapters and option snapshots are shared by all steps, and so are the mutable
    /// Error, ComputerNameChange and BootstrapperEvent members, so a caller should read Error
    /// straight after a step returns false, before another step overwrites it.
    /// </summary>
    public class ManufacturingAdapter : IManufacturingAdapter
    {
        /// <summary>
        /// Created per adapter in the constructor; supplies the template and local directories used
        /// by SetupDashFiles and performs the environment setup called by SetupEnviromentVariables.
        /// </summary>
        private Constants _constants;

        private ILogger<ManufacturingAdapter> _logger;
        private IChangeSerialNumberAdapter _changeSerialNumberAdapter;
        private IWindowsServiceAdapter _windowsServiceAdapter;
        private IInstallPackageAdapter _installPackageAdapter;
        private IFirmwareUpdateAdapter _firmwareUpdateAdapter;
        /// <summary>
        /// Runs the external tools and scripts; every call site here treats ExitCode 0 as success
        /// and copies Output into Error otherwise.
        /// </summary>
        private readonly IProcessMgr _processMgr;
        private IAtoMxAccessManagement _atoMxAccessManagement;
        private IAtoMxCertificateManagement _atoMxCertificateManagement;
        private IInstrumentSettingsManagement _instrumentSettingsManagement;
        /// <summary>
        /// Source of the user and password passed to the Splunk install script.
        /// </summary>
        private readonly HealthMonitoringSettings _healthMonitoringSettings;
        /// <summary>
        /// Option snapshot whose flags choose between acting, simulating and skipping for most
        /// steps, and which supplies tool names, arguments, paths, firewall rules and shortcuts.
        /// </summary>
        private readonly global::TalviTo.SMI.Install.Bootstrapper.Configuration.ManufacturingSettings _manufacturingSettings;

        /// <summary>
        /// Resolved by key in the constructor; only its WindowsServiceName is used, to detect an
        /// existing install.
        /// </summary>
        private SMIWindowsService _postgresService;
        private SMIWindowsService _splunkService;

        /// <summary>
        /// Both paths are relative to HKEY_LOCAL_MACHINE, because SetRegistryValue opens them under
        /// Registry.LocalMachine.
        /// </summary>
        private const string NtpClientRegPath = "SYSTEM\\CurrentControlSet\\Services\\W32Time\\TimeProviders\\NtpClient";
        private const string W32TimeServiceRegPath = "SYSTEM\\CurrentControlSet\\Services\\W32Time";

        /// <summary>
        /// Computer name format based on
        /// https://learn.microsoft.com/en-us/windows/win32/api/sysinfoapi/ne-sysinfoapi-computer_name_format
        /// </summary>
        private enum COMPUTER_NAME_FORMAT
        {
            ComputerNamePhysicalDnsHostname = 5
        }
        /// <summary>
        /// Rename the computer name
        /// https://learn.microsoft.com/en-us/windows/win32/api/sysinfoapi/nf-sysinfoapi-setcomputernameexa
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetComputerNameEx(COMPUTER_NAME_FORMAT nameType, string lpBuffer);

        /// <summary>
        /// Option values are read once here, so later changes to the bound settings are not seen by
        /// this instance; listeners must subscribe to the BootstrapperEvent created here to receive
        /// any progress messages.
        /// </summary>
        public ManufacturingAdapter(ILogger<ManufacturingAdapter> logger, IGatherLogsAdapter gatherLogsAdapter,
            IChangeSerialNumberAdapter changeSerialNumberAdapter, IWindowsServiceAdapter windowsServiceAdapter,
            IInstallPackageAdapter installPackageAdapter, IFirmwareUpdateAdapter firmwareUpdateAdapter,
            IAtoMxAccessManagement atoMxAccessManagement, IAtoMxCertificateManagement atoMxCertificateManagement, IInstrumentSettingsManagement instrumentSettingsManagement,
            IProcessMgr processMgr, IOptions<RootSettings> rootSettings, IOptions<SMIServicesSettings> smiServiceSettings, IOptions<HealthMonitoringSettings> healthMonitoringSettings, IOptions<global::TalviTo.SMI.Install.Bootstrapper.Configuration.ManufacturingSettings> manufacturingSettings)
        {
            _logger = logger;
            _changeSerialNumberAdapter = changeSerialNumberAdapter;
            _windowsServiceAdapter = windowsServiceAdapter;
            _installPackageAdapter = installPackageAdapter;
            _firmwareUpdateAdapter = firmwareUpdateAdapter;
            _processMgr = processMgr;
            _atoMxAccessManagement = atoMxAccessManagement;
            _atoMxCertificateManagement = atoMxCertificateManagement;
            _instrumentSettingsManagement = instrumentSettingsManagement;
            _healthMonitoringSettings = healthMonitoringSettings.Value;
            _manufacturingSettings = manufacturingSettings.Value;
            BootstrapperEvent = new BootstrapperEvent();
            _constants = new Constants();
            // Matches the entry whose key is exactly "Postgres" (ordinal, case-sensitive);
            // InstallPostgres and InstallSplunk dereference these fields, so a missing entry makes
            // those methods fail through their catch blocks.
            _postgresService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "Postgres").Value;
            _splunkService = smiServiceSettings.Value.Services.FirstOrDefault(s => s.Key == "Splunk").Value;
        }
        /// <summary>
        /// Reset to false at the start of SetComputerNameFromSerial and set true after a real or
        /// simulated rename; Reboot restarts the machine only when it is true.
        /// </summary>
        public bool ComputerNameChange { get; set; }
        /// <summary>
        /// Holds the most recent failure text; this class overwrites it on later failures and never
        /// clears it, and several failure paths only log without setting it.
        /// </summary>
        public string Error { get; set; }
        /// <summary>
        /// Receives every message from LogEvent and TriggerEvent; replacing it after construction
        /// drops the listeners attached to the old instance.
        /// </summary>
        public BootstrapperEvent BootstrapperEvent { get; set; }


        #region private methods

        /// <summary>
        /// Writes one DWORD under HKLM and reports success as a bool, putting the reason in Error
        /// on failure: a missing key gives "Cannot open registry key", any exception gives its
        /// message.
        /// </summary>
        private bool SetRegistryValue(string keyPath, string valueName, int value)
        {
            bool result = true;
            try
            {
                // Opening writable needs write access to HKLM; a missing key returns null rather
                // than throwing, which the check below handles, while an access failure throws
                // into the catch.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, true))
                {
                    if (key == null)
                    {
                        result = false;
                        Error = $"Cannot open registry key: {keyPath}";
                        return result;
                    }
                    // SetValue creates the value if it is absent and replaces it otherwise, always
                    // stored as DWORD.
                    key.SetValue(valueName, value, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Error = $"Failed to set registry value. {ex.Message}"; ;
            }
            return result;
        }
        /// <summary>
        /// Restarts the configured time service through the Windows service adapter and copies that
        /// adapter's Error into this class's Error when the restart fails.
        /// </summary>
        private bool RestartTimeService()
        {
            LogEvent(LogEventType.Information, $"Restarting time service {_manufacturingSettings.DateTimeSettings.DateTimeService}");
            bool result = _windowsServiceAdapter.RestartService(_manufacturingSettings.DateTimeSettings.DateTimeService);
            if (!result)
            {
                Error = _windowsServiceAdapter.Error;
                LogEvent(LogEventType.Warning, _windowsServiceAdapter.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes embedded quotes with a backslash; for
        /// example, My"PC becomes "My\"PC", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Raises a message on BootstrapperEvent with no EventLogFormat, so the DoWorkState keeps
        /// its default formatting.
        /// </summary>
        public void TriggerEvent(string msg, LogEventType logEventType)
        {
            var doWorkState = new DoWorkState()
            {
                LogEventType = logEventType,
                Message = msg
            };
            BootstrapperEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Builds the message text, appending the exception message when one is given: ("Failed to
        /// install", ex with Message "Access denied") yields "Failed to install: Access denied"; a
        /// null message becomes "".
        /// </summary>
        public void LogEvent(LogEventType logEventType, string message, EventLogFormat eventLogFormat = null, Exception ex = null)
        {
            string msg= message ?? "";
            if (ex != null)
            {
                msg += $": {ex.Message}";
            }
            var doWorkState = new DoWorkState()
            {
                LogEventType = logEventType,
                Message = msg,
            };
            // Assigned only when supplied, so a null argument leaves DoWorkState's own default
            // format in place.
            if (eventLogFormat != null)
            {
                doWorkState.EventLogFormat = eventLogFormat;
            }
            BootstrapperEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Passed as the output callback to ExecutePowerShellScript; each piece of output is
        /// prefixed with the script name and raised as Error when the output type is Error,
        /// otherwise as Information.
        /// </summary>
        private void LogPowerShellOutput(string data, string scriptName, OutputType outputType)
        {

            LogEventType logEventType = LogEventType.Information;
            if (outputType == OutputType.Error)
            {
                logEventType = LogEventType.Error;
            }
            TriggerEvent($"{scriptName}: {data}", logEventType);
        }

        #endregion

        #region public methods


        /// <summary>
        /// Four outcomes: with RebootSettings.Reboot off it only logs a simulated reboot or "not
        /// required"; with it on, it runs the configured reboot tool only when ComputerNameChange
        /// is true. Reboot returns no success value, and exceptions are logged, not rethrown.
        /// </summary>
        public async Task Reboot()
        {
            LogEvent(LogEventType.Information, "Begin Reboot", new EventLogFormat { IsBold = true });
            try
            {
                if (!_manufacturingSettings.RebootSettings.Reboot)
                {
                    if (ComputerNameChange)
                    {
                        LogEvent(LogEventType.Warning, $"Simulate: Rebooting computer '{Environment.MachineName}");
                        return;
                    }
                    else
                    {
                        LogEvent(LogEventType.Information, $"Simulate: Reboot is not required since computer name did not change");
                        return;
                    }

                }

                if (ComputerNameChange)
                {
                    LogEvent(LogEventType.Information, $"Rebooting computer '{Environment.MachineName}");
                    var command = _manufacturingSettings.RebootSettings.RebootTool;
                    var args = _manufacturingSettings.RebootSettings.RebootToolArgs;
                    _processMgr.ExecuteShellCommand(command, args, 120000);
                    return;
                }
                else
                {
                    LogEvent(LogEventType.Information, $"Reboot is not required since computer name did not change");
                    return;
                }

            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to configure date and time", null, ex);
                return;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Reboot");
            }
        }


        /// <summary>
        /// Toggles time sync off and on around two service restarts, then runs the sync tool; steps
        /// run strictly in order and the first failing step returns false, leaving the registry as
        /// written so far.
        /// </summary>
        public async Task<bool> ConfigureDateTime()
        {
            LogEvent(LogEventType.Information, "Begin Configure Date and Time", new EventLogFormat { IsBold = true });
            try
            {
                if (!_manufacturingSettings.DateTimeSettings.ConfigureDateTime)
                {
                    LogEvent(LogEventType.Warning, "Skipping date and time configuration");
                    return true;
                }

                // 1) Set time automatically Off
                LogEvent(LogEventType.Information, $"Time sync Step 1: Set time automatically 'Off'");
                // If a later step fails, NtpClient Enabled stays at 0 as written here, because no
                // step rolls back earlier writes.
                if (!SetRegistryValue(NtpClientRegPath, "Enabled", 0))
                {
                    return false;
                }

                // 2) Restart the time service
                LogEvent(LogEventType.Information, $"Time sync Step 2: Restarting time service");
                if (!RestartTimeService())
                {
                    return false;
                }

                // 3) Set time automatically On
                LogEvent(LogEventType.Information, $"Time sync Step 3: Set time automatically 'On'");
                // Both values must be written before the restart in step 4 for that restart to
                // pick them up; either failure stops before the restart.
                if (!SetRegistryValue(W32TimeServiceRegPath, "Start", 2))
                {
                    return false;
                }
                if (!SetRegistryValue(NtpClientRegPath, "Enabled", 1))
                {
                    return false;
                }

                // 4) Restart the time service
                LogEvent(LogEventType.Information, $"Time sync Step 4: Restarting time service");
                if (!RestartTimeService())
                {
                    return false;
                }

                // 5)  Trigger Sync Now
                LogEvent(LogEventType.Information, $"Time sync Step 5: Trigger 'Sync Now'");
                string command = _manufacturingSettings.DateTimeSettings.DateTimeSyncTool;
                var args = _manufacturingSettings.DateTimeSettings.DateTimeSyncToolArgs;
                // ExecuteShellCommand takes its timeout in milliseconds: two minutes here, as in Reboot.
                var processResult = await _processMgr.ExecuteShellCommand(command, args, 120000);

                // A nonzero exit code is the only failure signal from the sync tool; its output
                // becomes Error and is logged.
                if (processResult.ExitCode != 0)
                {
                    Error = processResult.Output;
                    LogEvent(LogEventType.Error, $"Time sync failed. {processResult.Output}");
                    return false;
                }
                LogEvent(LogEventType.Information, $"Date and time sync completed successfully.");
                return true;

            }
            catch (Exception ex)
            {
                Error = $"Failed to configure date and time. {ex.Message}";
                LogEvent(LogEventType.Error, $"Failed to configure date and time", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Configure Date and Time");
            }
        }



        /// <summary>
        /// Writes a disk script to a temp file, runs the disk tool with that file as an argument,
        /// and deletes the file in finally whether the run succeeded, failed or was only simulated.
        /// </summary>
        public async Task<bool> ConfigureDisk()
        {
            LogEvent(LogEventType.Information, "Begin Configure Disk", new EventLogFormat { IsBold = true });

            string? scriptPath = null;
            try
            {
                // GetTempFileName creates an empty file; it and the script are created even in
                // simulate mode, so temp-file errors fail the step even when ConfigureDisk is off.
                scriptPath = Path.GetTempFileName();
                LogEvent(LogEventType.Information, $"Create {_manufacturingSettings.DiskSettings.DiskTool} temporary file");
                // Every script line comes from DiskSettings values interpolated as they are; a
                // null value becomes an empty string in the script.
                File.WriteAllText(scriptPath, $@"
                    select disk {_manufacturingSettings.DiskSettings.DiskNumber}
                    online disk
                    attributes disk clear readonly
                    convert gpt
                    create partition primary
                    format fs={_manufacturingSettings.DiskSettings.FileSystem} label={_manufacturingSettings.DiskSettings.VolumnLabel} quick unit={_manufacturingSettings.DiskSettings.AllocationUnit}
                    assign letter={_manufacturingSettings.DiskSettings.DriveLetter}
                    exit
                    ");
                string command = _manufacturingSettings.DiskSettings.DiskTool ?? "";
                // DiskToolArgs is a format string whose {0} receives the quoted script path: "/s
                // {0}" becomes /s "C:\Temp\tmp1A2B.tmp". A null format or stray braces throw here,
                // and the catch returns false.
                string args = String.Format(_manufacturingSettings.DiskSettings.DiskToolArgs, "\"" + scriptPath + "\"");
                int timeoutMs = _manufacturingSettings.DiskSettings.DiskToolTimeoutSeconds;
                if (_manufacturingSettings.DiskSettings.ConfigureDisk)
                {
                    LogEvent(LogEventType.Warning, $"Configuring disk {_manufacturingSettings.DiskSettings.DiskNumber}");
                    var processResult = await _processMgr.ExecuteShellCommand(command, args, timeoutMs);
                    // A nonzero exit sets Error from the tool output but logs nothing here;
                    // exceptions, in contrast, are logged but leave Error unchanged.
                    if (processResult.ExitCode != 0)
                    {
                        Error = processResult.Output;
                        return false;
                    }
                }
                else
                {
                    LogEvent(LogEventType.Warning, $"Simulate: Configuring disk {_manufacturingSettings.DiskSettings.DiskNumber}");
                }
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to configure disk", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, $"Delete {_manufacturingSettings.DiskSettings.DiskTool} temporary file");
                // File.Exists returns false for null, so this check does not throw when
                // GetTempFileName failed before scriptPath was assigned.
                if (File.Exists(scriptPath))
                    File.Delete(scriptPath);
                LogEvent(LogEventType.Information, "End Configure Disk");
            }
        }

        /// <summary>
        /// Runs the configured network adapter setup script with the computer name as a quoted
        /// argument; false comes from a missing script, a nonzero exit code or an exception.
        /// </summary>
        public async Task<bool> ConfigurePCBANetworks(string computerName)
        {
            LogEvent(LogEventType.Information, "Begin Configure PCBA Networks and COM ports", new EventLogFormat { IsBold = true });
            try
            {
                // Path.Combine returns the second part unchanged when it is rooted, so the setting
                // may be absolute or relative to the application directory; GetFullPath then
                // resolves any ".." segments.
                var scriptPath = Path.Combine(AppContext.BaseDirectory, _manufacturingSettings.NetworkAdapterSettings.NetworkAdapterSetupScript);
                scriptPath = Path.GetFullPath(scriptPath);
                var args = $"-ComputerName {QuoteArgument(computerName)}";

                // The existence check runs before the ConfigurePCBANetworks flag, so a missing
                // script fails the step even when configuration is switched off.
                if (!File.Exists(scriptPath))
                {
                    LogEvent(LogEventType.Error, $"NetworkAdapterSetup script does not exist. {scriptPath}");
                    return false;
                }

                LogEvent(LogEventType.Information, $"Executing NetworkAdapterSetup script {scriptPath}");

                if (!_manufacturingSettings.NetworkAdapterSettings.ConfigurePCBANetworks)
                {
                    LogEvent(LogEventType.Warning, "Skipping PCBA Networks and COM ports configuration");
                    return true;
                }

                // Script output is routed to LogPowerShellOutput as it arrives, so it appears in
                // the event stream under the script path as its name.
                var processResult = await _processMgr.ExecutePowerShellScript(scriptPath, args, 720000, LogPowerShellOutput);
                if (processResult.ExitCode != 0)
                {
                    Error = processResult.Output;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, "Failed to configure PCBA Networks and COM ports", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Configure PCBA Networks and COM ports");
            }
        }


        /// <summary>
        /// Builds a name from a fixed prefix plus the last four serial characters and renames the
        /// machine only when it differs; returns the resulting name, or null with Error set on
        /// invalid input, a failed rename or an exception.
        /// </summary>
        public string SetComputerNameFromSerial(string serialNumber)
        {
            LogEvent(LogEventType.Information, "Begin Set Computer Name", new EventLogFormat { IsBold = true });
            // Cleared first so any early return or failure leaves Reboot seeing no change from
            // this call.
            ComputerNameChange = false;
            try
            {
                // Validate serial length
                if (string.IsNullOrWhiteSpace(serialNumber) || serialNumber.Length < 4)
                {
                    Error = "Serial number must be at least 4 characters long.";
                    return null;
                }

                // Get last four characters
                var lastFour = serialNumber[^4..];
                var desiredName = "CosMx-" + lastFour;

                var currentName = Environment.MachineName;

                // Compared ignoring case, so a machine already named in different case counts as
                // matching and is not renamed.
                if (string.Equals(currentName, desiredName, StringComparison.OrdinalIgnoreCase))
                {
                    LogEvent(LogEventType.Information, $"Computer name is already '{desiredName}'. No changes required.");
                    // Returns the current spelling, which can differ in case from desiredName.
                    return currentName;
                }
                else
                {
                    LogEvent(LogEventType.Information, $"Renaming computer from '{currentName}' to '{desiredName}'");
                    if (_manufacturingSettings.ChangeComputerName)
                    {
                        // SetLastError = true on the import is what makes
                        // Marshal.GetLastWin32Error return this call's error code.
                        if (!SetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNamePhysicalDnsHostname, desiredName))
                        {
                            int error = Marshal.GetLastWin32Error();
                            Error = $"Failed to rename computer. Win32 error code: {error}";
                            LogEvent(LogEventType.Error, Error);
                            return null;
                        }
                        ComputerNameChange = true;
                        LogEvent(LogEventType.Information, "Computer name changed was successfull");
                        LogEvent(LogEventType.Warning, "A reboot is required for the change to take full effect.");
                    }
                    else
                    {
                        // Simulation also sets the flag, so Reboot's simulate branch reports a
                        // reboot in the same case the real branch would perform one.
                        ComputerNameChange = true;
                        LogEvent(LogEventType.Information, "Simulate: Computer name changed successfull");
                        LogEvent(LogEventType.Warning, "Simulate: A reboot is required for the change to take full effect.");
                    }
                    return desiredName;
                }
            }
            catch (Exception ex)
            {
                Error = $"Failed to rename computer. {ex.Message}";
                LogEvent(LogEventType.Error, $"Failed to rename computer", null, ex);
                return null;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Set Computer Name");
            }

        }

        /// <summary>
        /// Reads the instrument settings, stores the serial number, writes them back and, only if
        /// that write succeeds, sets up the Dash files with the same serial; a write failure is
        /// logged from the settings manager, leaving this class's Error unchanged.
        /// </summary>
        public bool SetupInstrumentConfigurationFile(string serialNumber)
        {
            LogEvent(LogEventType.Information, "Begin Setup Instrument Settings File", new EventLogFormat { IsBold = true });
            bool result = true;

            try
            {
                // Setup instrument settings files
                var instrumentSettings = _instrumentSettingsManagement.Read();
                // A null read is treated as no existing settings, so a fresh object is written
                // instead of failing.
                if (instrumentSettings == null)
                {
                    instrumentSettings = new InstrumentSettings();
                }

                instrumentSettings.InstrumentSN = serialNumber;
                result = _instrumentSettingsManagement.Write(instrumentSettings);
                if (!result)
                {
                    LogEvent(LogEventType.Error, _instrumentSettingsManagement.Error);
                }
                else
                {
                    // Setup Dash config files
                    result = SetupDashFiles(instrumentSettings.InstrumentSN);
                }

                return result;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to create instrument settings file", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Setup Instrument Settings File");
            }

        }

        /// <summary>
        /// Copies template files into the local Config folder without overwriting, then rewrites
        /// two keys in the Dash local settings JSON; returns false when that settings file is
        /// absent or any exception occurs.
        /// </summary>
        public bool SetupDashFiles(string instrumentSerialNumber)
        {
            LogEvent(LogEventType.Information, "Begin Setup Dash Configuration Files", new EventLogFormat { IsBold = true });
            bool result = true;

            try
            {

                var templatesDir = _constants.TemplatesDirectory;
                var configDir = Path.Combine(_constants.SmiLocalDirectory, "Config");

                LogEvent(LogEventType.Information, $"Dash template files migration to: {templatesDir}");
                // A newly created templates folder is empty, so nothing is copied and the outcome
                // depends on whether the settings file already exists in Config.
                if (!Directory.Exists(templatesDir))
                {
                    Directory.CreateDirectory(templatesDir);
                }

                // 1) Copy all files from Templates to Config (if they don't already exist there)
                foreach (var sourceFile in Directory.GetFiles(templatesDir))
                {
                    string fileName = Path.GetFileName(sourceFile);
                    // The Config folder is not created here; if it does not exist File.Copy throws
                    // and the catch returns false.
                    string destFile = Path.Combine(configDir, fileName);

                    // Existing files are kept, so rerunning this step never replaces a config that
                    // was already edited.
                    if (!File.Exists(destFile))
                    {
                        LogEvent(LogEventType.Information, $"Dash template file copied: {fileName}");
                        File.Copy(sourceFile, destFile);
                    }
                    else
                    {
                        LogEvent(LogEventType.Warning, $"Dash template file already exists: {fileName}");
                    }
                }

                // 2) Update InstrumentSN and ProductionMachine in DashInstrumentSettings_local.json
                var settingsFilePath = Path.Combine(configDir, "DashInstrumentSettings_local.json");

                if (!File.Exists(settingsFilePath))
                {
                    LogEvent(LogEventType.Error, $"Settings file not found: {settingsFilePath}");
                    result = false;
                }
                else
                {
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        ReadCommentHandling = JsonCommentHandling.Skip,
                        AllowTrailingCommas = true,
                        WriteIndented = true
                    };

                    // Read existing file & parse into a Dictionary
                    string jsonText = File.ReadAllText(settingsFilePath);
                    // Values are held as JsonElement and written back as read; a JSON null
                    // document yields an empty dictionary, and comments in the file are lost
                    // because they are skipped on reading.
                    var settings = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonText, options) ?? new();


                    // The indexer matches keys exactly, adding the key when it is absent; all
                    // other keys are serialized back with their existing values.
                    settings["InstrumentSN"] = instrumentSerialNumber;
                    settings["ProductionMachine"] = false;
                    // Only modify those keys; anything else in JSON remains untouched
                    string updatedJson = JsonSerializer.Serialize(settings, options);
                    File.WriteAllText(settingsFilePath, updatedJson);

                    LogEvent(LogEventType.Information, $"Updated settings in {settingsFilePath}");
                    LogEvent(LogEventType.Information, $"InstrumentSN: {instrumentSerialNumber}");
                    LogEvent(LogEventType.Information, $"ProductionMachine: false");
                }

                return result;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed Dash configuration files setup", null, ex);
                result = false;
                return result;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Setup Dash Configuration Files");
            }
        }

        /// <summary>
        /// Only reads the AtoMx access and certificate data; success means both reads returned
        /// non-null, and the certificate read is skipped when the access read fails.
        /// </summary>
        public bool SetupAtoMxConfigurationFiles()
        {
            LogEvent(LogEventType.Information, "Begin Setup AtoMx Configuration Files", new EventLogFormat { IsBold = true });

            try
            {
                var atomxAccess = _atoMxAccessManagement.Read();
                if (atomxAccess == null)
                {
                    LogEvent(LogEventType.Error, _atoMxAccessManagement.Error);
                    return false;
                }

                var atomxCertificates = _atoMxCertificateManagement.Read();
                if (atomxCertificates == null)
                {
                    LogEvent(LogEventType.Error, _atoMxCertificateManagement.Error);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to create AtoMx configuration files", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Setup AtoMx Configuration Files");
            }
        }

        /// <summary>
        /// Delegates to Constants.SetUpSMIEnvironment; any exception becomes a logged false.
        /// </summary>
        public bool SetupEnviromentVariables()
        {
            LogEvent(LogEventType.Information, "Begin Configure Environment Variables", new EventLogFormat { IsBold = true });

            try
            {
                _constants.SetUpSMIEnvironment();
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to set SMI environment variables", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Configure Environment Variables");
            }

        }

        /// <summary>
        /// Applies each non-ignored firewall rule in ascending Order and keeps going after a
        /// failure. There is no catch block, so an exception reaches the caller after the End
        /// message is logged.
        /// </summary>
        public bool SetupFirewallRules()
        {
            LogEvent(LogEventType.Information, "Begin Setup Firewall Rules", new EventLogFormat { IsBold = true });

            try
            {
                if (!_manufacturingSettings.FirewallRulesSettings.SetFirewallRules)
                {
                    LogEvent(LogEventType.Warning, $"Skipping setup of firewall rules");
                    return true;
                }
               
                bool result = true;
                // OrderBy is stable, so rules with equal Order run in the dictionary's enumeration
                // order.
                foreach (var firewallRule in _manufacturingSettings.FirewallRulesSettings.FirewallRules.Values.OrderBy(rule => rule.Order))
                {
                    
                    if (!firewallRule.Ignore)
                    {
                        bool ruleResult = _windowsServiceAdapter.SetFirewallRule(firewallRule.Application, firewallRule.Name, firewallRule.Action, firewallRule.Args);
                        if (!ruleResult)
                        {
                            // No rule match criteria, ignore, Application does not exist
                            if (!_windowsServiceAdapter.Error.Contains("No rules match the specified criteria", StringComparison.OrdinalIgnoreCase))
                            {
                                LogEvent(LogEventType.Error,_windowsServiceAdapter.Error);
                            }
                            else
                            {
                                ruleResult = true;
                            }
                        }
                        // Accumulates with AND: for rules A, B, C where only B fails, all three
                        // are still attempted and the method returns false.
                        result &= ruleResult;
                    }
                    else
                    {
                        LogEvent(LogEventType.Warning, $"Ignoring firewall rule '{firewallRule.Application}'");
                    }

                }
     
                return result;

            }
            finally
            {
                LogEvent(LogEventType.Information, "End Setup Firewall Rules");
            }

        }

        /// <summary>
        /// Copies the configured dll to two target folders with overwrite, then creates desktop
        /// shortcuts to existing folders; only an exception makes it return false.
        /// </summary>
        public bool SetupAssets()
        {
            LogEvent(LogEventType.Information, "Begin Copy Assets", new EventLogFormat { IsBold = true });

            try
            {
                // Copy Opticon dll
                LogEvent(LogEventType.Information, $"Copy Opticon dll to {_manufacturingSettings.AssetPaths.OpticonTargetPath1}");
                string sourceFile = _manufacturingSettings.AssetPaths.OpticonSourcePathFile;
                string destFile = Path.Combine(_manufacturingSettings.AssetPaths.OpticonTargetPath1, Path.GetFileName(sourceFile));
                // Overwrites an existing file; a missing target folder throws, so the remaining
                // copy and all shortcuts are skipped and the step returns false.
                File.Copy(sourceFile, destFile, true);

                LogEvent(LogEventType.Information, $"Copy Opticon dll to {_manufacturingSettings.AssetPaths.OpticonTargetPath2}");
                sourceFile = _manufacturingSettings.AssetPaths.OpticonSourcePathFile;
                destFile = Path.Combine(_manufacturingSettings.AssetPaths.OpticonTargetPath2, Path.GetFileName(sourceFile));
                File.Copy(sourceFile, destFile, true);


                // A shortcut whose folder is missing only logs a warning and does not change the
                // true result.
                foreach (var shortcut in _manufacturingSettings.AssetPaths.Shortcuts.Values)
                {
                    if (!shortcut.Ignore)
                    {
                        // Relative targets resolve from the application directory: with base
                        // C:\App\ and target ..\Tools the path becomes C:\Tools.
                        string path = Path.GetFullPath(
                            Path.Combine(AppContext.BaseDirectory, shortcut.Target));

                        if (Directory.Exists(path))
                        {
                            LogEvent(LogEventType.Information,
                                $"Create desktop shortcut {shortcut.Name} to folder {path}");
                            CreateDesktopShortcut(shortcut.Name, path);
                        }
                        else
                        {
                            LogEvent(LogEventType.Warning,
                                $"Cannot create desktop shortcut {shortcut.Name}. {path} folder does not exist.");
                        }
                    }
                    else
                    {
                        LogEvent(LogEventType.Warning, $"Ignoring shortcut '{shortcut.Name}'");
                    }
                }



                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to copy assets", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Copy Assets");
            }
        }

        /// <summary>
        /// Creates or replaces a .lnk on the current user's desktop through the WScript shell COM
        /// objects; exceptions propagate to the caller, which in SetupAssets is its catch.
        /// </summary>
        public void CreateDesktopShortcut(string shortcutName, string targetPath, string arguments = "")
        {

            string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                shortcutName + ".lnk");

            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);

            shortcut.TargetPath = targetPath;
            shortcut.Arguments = arguments;
            // The working directory is the target's parent: target C:\Tools\Bin gives C:\Tools.
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.WindowStyle = 1;
            shortcut.Description = "Shortcut for " + shortcutName;
            shortcut.Save();
        }

        /// <summary>
        /// Checks for an existing service first, then the InstallPostgres flag, then the script
        /// file, and only then runs the script; an existing install or a disabled flag returns true
        /// without running anything.
        /// </summary>
        public async Task<bool> InstallPostgres()
        {
            LogEvent(LogEventType.Information, "Begin Progress Install", new EventLogFormat { IsBold = true });

            try
            {
                // A null _postgresService throws here, and the catch turns it into false.
                if (_windowsServiceAdapter.IsServiceInstalled(_postgresService.WindowsServiceName))
                {
                    LogEvent(LogEventType.Warning, $"Postgres already installed");
                    return true;
                }

                string scriptPath = _manufacturingSettings.AssetPaths.PrerequisiteScriptPostgres;
                string filesPath = _manufacturingSettings.AssetPaths.PrerequisitePathPostgres;
                // FilesPath is wrapped in quotes without escaping, unlike the values passed
                // through QuoteArgument.
                string scriptArgs = $"-DeploymentType install -DeployMode Silent -FilesPath \"{filesPath}\"";
                if (!_manufacturingSettings.InstallPostgres)
                {
                    LogEvent(LogEventType.Warning, "Skipping Postgres installation");
                    return true;
                }

                if (!File.Exists(scriptPath))
                {
                    LogEvent(LogEventType.Error, $"Postgres installation script does not exist. {scriptPath}");
                    return false;
                }

                LogEvent(LogEventType.Warning, $"Executing Postgres script {scriptPath}");

                var processResult =
                    await _processMgr.ExecutePowerShellScript(scriptPath, scriptArgs, 720000, LogPowerShellOutput);
                // A nonzero exit code puts the script output in Error; exceptions are logged
                // instead and leave Error unchanged.
                if (processResult.ExitCode != 0)
                {
                    Error = processResult.Output;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to install Postgres", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Progress Install");
            }

        }

        /// <summary>
        /// Same order of checks as InstallPostgres, using the Splunk service name, flag and script,
        /// with credentials from the health monitoring settings.
        /// </summary>
        public async Task<bool> InstallSplunk()
        {
            LogEvent(LogEventType.Information, "Begin Splunk Install", new EventLogFormat { IsBold = true });

            try
            {
                if (_windowsServiceAdapter.IsServiceInstalled(_splunkService.WindowsServiceName))
                {
                    LogEvent(LogEventType.Warning, $"Splunk already installed");
                    return true;
                }

                string scriptPath = _manufacturingSettings.AssetPaths.PrerequisiteScriptSplunk;
                string filesPath = _manufacturingSettings.AssetPaths.PrerequisitePathSplunk;
                // User and password go through QuoteArgument, so embedded quotes are escaped; the
                // install root is quoted as it stands.
                string scriptArgs =
                    $"-action install -username {QuoteArgument(_healthMonitoringSettings.SplunkUser)} -password {QuoteArgument(_healthMonitoringSettings.SplunkPwd)} -SplunkInstallRoot \"{filesPath}\"";

                if (!_manufacturingSettings.InstallSplunk)
                {
                    LogEvent(LogEventType.Warning, "Skipping Splunk installation");
                    return true;
                }

                if (!File.Exists(scriptPath))
                {
                    LogEvent(LogEventType.Error, $"Splunk installation script does not exist. {scriptPath}");
                    return false;
                }

                LogEvent(LogEventType.Warning, $"Executing Splunk script {scriptPath}");

                var processResult =
                    await _processMgr.ExecutePowerShellScript(scriptPath, scriptArgs, 720000, LogPowerShellOutput);
                // A nonzero exit code puts the script output in Error; exceptions are only logged.
                if (processResult.ExitCode != 0)
                {
                    Error = processResult.Output;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to install Splunk", null, ex);
                return false;
            }
            finally
            {
                LogEvent(LogEventType.Information, "End Splunk Install");
            }
        }


        #endregion
    }
}
