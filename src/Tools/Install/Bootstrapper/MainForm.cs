/*
 * Runs an upgrade window that first checks whether an upgrade may run and then performs it in two
 * background passes. Showing the form either forces local-package mode or starts an online check
 * on backgroundWorkerVersionCheck. Choosing a package starts a local check, and each check's
 * completion enables or blocks the start button. Starting runs backgroundWorkerInstall with an
 * Upgrade state, and a successful pass restarts it with an Install state. Every step reports
 * Working, then Success or Failure, which the UI thread draws onto one of seven indicator rows.
 * Events from the subscribed adapters reach the log through HandleEvent.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Principal;
using TalviTo.SMI.Install.Bootstrapper;
using Microsoft.Extensions.Options;
using ISystemInformation = TalviTo.SMI.Tools.Common.ServiceAdapters.Models.ISystemInformation;
using Configuration = TalviTo.SMI.Install.Bootstrapper.Configuration; // Configuration; sub-folder for settings
using ProgressState = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState;
using TalviTo.SMI.Common.NetworkManagement;

namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Milliseconds the version check pauses between its status messages. The constructor
        /// replaces this starting value with BackgroundWorkerTimeoutSeconds * 1000, so a setting of
        /// 2 gives 2000 ms per pause.
        /// </summary>
        int _delay = 1;
        /// <summary>
        /// Resource manager that LoadResources uses to pull the four status bitmaps out of the
        /// bootstrapper's resources.
        /// </summary>
        System.Resources.ResourceManager _rm;
        /// <summary>
        /// Placeholder shown as the latest version whenever no version is known: before any check,
        /// when the update mode is switched, and when a package or online lookup yields nothing.
        /// </summary>
        string szLatestVersionDefault = "N/A";

        /// <summary>
        /// Status marks for the picture-box indicators, chosen by MapProgressStateToImage. A mark
        /// stays null if its resource name is not found, and UpdateProgressPictureBox then leaves
        /// the row's image unchanged.
        /// </summary>
        Bitmap _passMark;
        Bitmap _failMark;
        Bitmap _busyMark;
        Bitmap _pauseMark;

        /// <summary>
        /// Instrument settings read in the constructor and read again on Load. The serial number
        /// from this object is bound to its label and copied into every install state.
        /// </summary>
        TalviTo.SMI.Common.Settings.InstrumentSettings instrumentSettings;
        /// <summary>
        /// Source of the installed version, environment and computer name, and of the support
        /// checks the version check runs.
        /// </summary>
        ISystemInformation sysInfoService;

        /// <summary>
        /// Values for the System Information box. MainForm_VisibleChanged copies them into their
        /// labels, and the current and latest versions are posted again after an upgrade pass and
        /// after each version check.
        /// </summary>
        string _environment;
        string _versionCurrent;
        /// <summary>
        /// Version the upgrade targets. It is set by the version check from the package or the
        /// online lookup, passed to the URL check and to ApplyUpdates, and given to UserActionForm.
        /// It is written on the version-check worker thread and shown on the UI thread once that
        /// check completes.
        /// </summary>
        string _versionLatest;
        string _computerName;
        /// <summary>
        /// Shown as the configuration type. The constructor switches it to "Local" when local mode
        /// is enabled or a local update path was given.
        /// </summary>
        string _configurationType = "AtoMx";
        /// <summary>
        /// Set when online updates are ruled out or an online check fails for network or URL
        /// reasons. From then on EnableControls leaves the online option disabled for the rest of
        /// the session.
        /// </summary>
        bool _networkError;
        bool _isCleanInstall;
        /// <summary>
        /// Set in quiet mode when the form is shown while a version check is still running. That
        /// check's completion then starts the upgrade instead of Mainform_Shown.
        /// </summary>
        bool _quietUpgradePending;
        /// <summary>
        /// Records that the package path changed while a version check was running. The completed
        /// check's result is then discarded and the new path is checked instead.
        /// </summary>
        bool _localPathChanged;

        /// <summary>
        /// Adapters injected through the constructor. Every adapter event listed in SubscribeEvents
        /// must also be listed in UnSubscribeEvents, so the handlers added at construction are
        /// removed on closing.
        /// </summary>
        private readonly TalviTo.SMI.Install.Bootstrapper.ServiceAdapters.ILogEventAdapter logEventAdapter;
        private readonly TalviTo.SMI.Install.Bootstrapper.ServiceAdapters.IBootStrapperAdapter bootStrapperAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.StateServiceAdapter.IStateServiceAdapter stateServiceAdapter;
        private readonly TalviTo.SMI.Common.ServiceAdapters.GatherLogs.IGatherLogsAdapter gatherLogsAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter.ITelemetryServiceAdapter telemetryServiceAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter.IChromePathFinderAdapter chromePathFinderAdapter;
        private readonly TalviTo.SMI.Common.Settings.IInstrumentSettingsManagement instrumentSettingsManagement;
        private readonly TalviTo.SMI.Common.Settings.IVersionSettingsManagement versionSettingsManagement;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.CgsCesAdapter.ICgsCesAdapter cgsCesAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter.IDatabaseAdapter databaseAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter.IMigrateAtoMxConnectionAdapter migrateAtoMxConnectionAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.LocalConfigDependencyAdapter.ILocalConfigDependencyAdapter localConfigAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter.IWindowsServiceAdapter windowsServiceAdapter;
        private readonly TalviTo.SMI.Common.ServiceAdapters.PackageInstall.IInstallPackageAdapter installPackageAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.BatchAdapter.IBatchAdapter batchAdapter;
        private readonly TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.IInstallOnlineAdapter installOnlineAdapter;
        private readonly TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.IDownloadAdapter downloadAdapter;
        /// <summary>
        /// Used by the online version check to confirm that the download URLs for the target
        /// version are reachable.
        /// </summary>
        private readonly INetworkServiceAdapter networkServiceAdapter;
        private readonly TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter.IFirmwareUpdateAdapter firmwareUpdateAdapter;
        private readonly TalviTo.SMI.Tools.Common.APIVersion.ICosMxServiceAPI cosMxServiceAPI;        
        /// <summary>
        /// Option values unwrapped in the constructor. GeneralSettings supplies the pause length,
        /// instruction texts, supported versions, update type and form layout options used
        /// throughout the form.
        /// </summary>
        private readonly Configuration.GeneralSettings generalSettings;
        private readonly Configuration.PreInstallSettings preInstallSettings;
        private readonly Configuration.PostInstallSettings postInstallSettings;
        /// <summary>
        /// Together with rootSettings.LocalUpdatePath, these settings decide whether the form
        /// offers online updates at all.
        /// </summary>
        private readonly TalviTo.SMI.Common.LocalAccessManagement.LocalAccessSettings localAccessSettings;
        /// <summary>
        /// Root settings with three roles here. Quiet suppresses dialogs and starts the upgrade on
        /// Shown, Force lets an unsupported upgrade path through, and LocalUpdatePath preselects a
        /// package file.
        /// </summary>
        private readonly Configuration.RootSettings rootSettings;
        private readonly TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate.INVidiaUpdateAdapter nvidiaUpdateAdapter;

        /// <summary>
        /// Stores every dependency, reads the instrument settings and sets the clean-install flag
        /// before building the controls. SubscribeEvents needs the adapters assigned first, so it
        /// runs after the assignments and after InitializeComponent. The Shown handler is attached
        /// here in code rather than in the designer file.
        /// </summary>
        public MainForm(
            TalviTo.SMI.Install.Bootstrapper.ServiceAdapters.ILogEventAdapter logEventAdapter,
            TalviTo.SMI.Install.Bootstrapper.ServiceAdapters.IBootStrapperAdapter bootStrapperAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.StateServiceAdapter.IStateServiceAdapter stateServiceAdapter,
            TalviTo.SMI.Common.ServiceAdapters.GatherLogs.IGatherLogsAdapter gatherLogsAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter.ITelemetryServiceAdapter telemetryServiceAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter.IChromePathFinderAdapter chromePathFinderAdapter,
            TalviTo.SMI.Common.Settings.IInstrumentSettingsManagement instrumentSettingsManagement,
            TalviTo.SMI.Common.Settings.IVersionSettingsManagement versionSettingsManagement,
            TalviTo.SMI.Tools.Common.ServiceAdapters.CgsCesAdapter.ICgsCesAdapter cgsCesAdapter,
            TalviTo.SMI.Tools.Common.APIVersion.ICosMxServiceAPI cosMxServiceAPI,
            TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter.IDatabaseAdapter databaseAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter.IMigrateAtoMxConnectionAdapter migrateAtoMxConnectionAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.LocalConfigDependencyAdapter.ILocalConfigDependencyAdapter localConfigAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter.IWindowsServiceAdapter windowsServiceAdapter,
            TalviTo.SMI.Common.ServiceAdapters.PackageInstall.IInstallPackageAdapter installPackageAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.BatchAdapter.IBatchAdapter batchAdapter,
            TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.IInstallOnlineAdapter installOnlineAdapter,
            TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.IDownloadAdapter downloadAdapter,
            INetworkServiceAdapter networkServiceAdapter,
            TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter.IFirmwareUpdateAdapter firmwareUpdateAdapter,
            TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate.INVidiaUpdateAdapter nvidiaUpdateAdapter,
            IOptions<Configuration.GeneralSettings> generalSettings,
            IOptions<Configuration.PreInstallSettings> preInstallSettings,
            IOptions<Configuration.PostInstallSettings> postInstallSettings,
            ISystemInformation sysInfo,
            TalviTo.SMI.Common.LocalAccessManagement.LocalAccessSettings localAccessSettings,
            Configuration.RootSettings rootSettings)
        {
            this.logEventAdapter = logEventAdapter;
            this.bootStrapperAdapter = bootStrapperAdapter;
            this.stateServiceAdapter = stateServiceAdapter;
            this.gatherLogsAdapter = gatherLogsAdapter;
            this.telemetryServiceAdapter = telemetryServiceAdapter;
            this.chromePathFinderAdapter = chromePathFinderAdapter;
            this.instrumentSettingsManagement = instrumentSettingsManagement;
            this.versionSettingsManagement = versionSettingsManagement;
            this.cgsCesAdapter = cgsCesAdapter;
            this.cosMxServiceAPI = cosMxServiceAPI;
            this.databaseAdapter = databaseAdapter;
            this.migrateAtoMxConnectionAdapter = migrateAtoMxConnectionAdapter;
            this.localConfigAdapter = localConfigAdapter;
            this.windowsServiceAdapter = windowsServiceAdapter;
            this.installPackageAdapter = installPackageAdapter;
            this.installOnlineAdapter = installOnlineAdapter;
            this.batchAdapter = batchAdapter;
            this.downloadAdapter = downloadAdapter;
            this.networkServiceAdapter = networkServiceAdapter;
            this.firmwareUpdateAdapter = firmwareUpdateAdapter;
            this.nvidiaUpdateAdapter = nvidiaUpdateAdapter;
            this.generalSettings = generalSettings.Value;
            this.preInstallSettings = preInstallSettings.Value;
            this.postInstallSettings = postInstallSettings.Value;
            this.sysInfoService = sysInfo;
            this.localAccessSettings = localAccessSettings;
            this.rootSettings = rootSettings;
            // First read of the instrument settings. MainForm_Load reads them again and binds the
            // serial number label to that fresh object.
            instrumentSettings = instrumentSettingsManagement.Read();
            _isCleanInstall = (sysInfoService.GetCosMxVersion().CompareTo("0.0.0.0") == 0);

            InitializeComponent();
            LoadResources();
            SubscribeEvents();

            // Shown fires after Load and VisibleChanged. In quiet mode, the online check that
            // VisibleChanged started may therefore still be running when Mainform_Shown looks at
            // it.
            this.Shown += new System.EventHandler(this.Mainform_Shown);

            // Start with the placeholder so the latest-version label reads it until a check
            // reports a real version.
            _versionLatest = szLatestVersionDefault;
            _environment = sysInfoService.GetServiceEnviroment("Identity");
            _versionCurrent = sysInfoService.GetCosMxVersion();
            _computerName = sysInfoService.GetComputerName();

            // Seconds become milliseconds: a BackgroundWorkerTimeoutSeconds of 3 makes each pause
            // in the version check 3000 ms.
            _delay = this.generalSettings.BackgroundWorkerTimeoutSeconds * 1000;
            _configurationType = "AtoMx";
            // Either enabled local mode or a non-empty LocalUpdatePath marks the configuration as
            // Local. LocalUpdatePath must not be null here because its Length is read.
            if (localAccessSettings.EnableLocalMode || (rootSettings.LocalUpdatePath.Length > 0))
            {
                _configurationType = "Local";
            }
        }

        /// <summary>
        /// Loads the four status bitmaps by resource name from the bootstrapper's resource
        /// assembly. A missing name leaves that mark null, which MapProgressStateToImage passes on.
        /// </summary>
        private void LoadResources()
        {
            _rm = new System.Resources.ResourceManager("TalviTo.SMI.Install.Bootstrapper.Properties.Resources", typeof(TalviTo.SMI.Install.Bootstrapper.Properties.Resources).Assembly);
            _busyMark = (Bitmap)_rm.GetObject("Busy_Mark");
            _pauseMark = (Bitmap)_rm.GetObject("Pause_Mark");
            _passMark = (Bitmap)_rm.GetObject("Pass_Mark");
            _failMark = (Bitmap)_rm.GetObject("Fail_Mark");
        }

        /// <summary>
        /// Prepares the controls once on Load. It hides and collapses the event list when
        /// ShowEvents is off, lets OverrideLock decide the start button's first state, and binds
        /// the serial number. Only one indicator set is created per run: picture-box marks when
        /// UsePictureBoxProgress is on, overlaid progress bars otherwise. Every later update checks
        /// the same setting to pick the matching set.
        /// </summary>
        private void InitializeControls()
        {
            listViewEvents.Visible = generalSettings.ShowEvents;
            splitContainer1.Panel2Collapsed = !generalSettings.ShowEvents;
            buttonStartInstall.Enabled = generalSettings.OverrideLock;
            // Binds the label's Text to InstrumentSN of the object just read in Load, with
            // formatting enabled and the source updated whenever the label's Text changes.
            labelSerialNumberValue.DataBindings.Add("Text", instrumentSettings, "InstrumentSN", true, DataSourceUpdateMode.OnPropertyChanged);

            if (generalSettings.FormSettings.UsePictureBoxProgress)
            {
                InitializePictureBoxes();
            }
            else
            {
                InitializeProgressBars();
            }

            InitializeProgressLabelErrors();
        }

        /// <summary>
        /// Returns all seven overlaid bars to their initial look before a new upgrade. The bars
        /// exist only after InitializeProgressBars ran, which happens only when
        /// UsePictureBoxProgress is off, and StartBackgroundWorkers calls this only in that case.
        /// </summary>
        public void ResetProgressBars()
        {
            customProgressBar0.Initialize();
            customProgressBar1.Initialize();
            customProgressBar2.Initialize();
            customProgressBar3.Initialize();
            customProgressBar4.Initialize();
            customProgressBar5.Initialize();
            customProgressBar6.Initialize();
        }

        /// <summary>
        /// Creates one progress bar over each of the seven picture boxes, index for index, so bar N
        /// covers the row of picture box N.
        /// </summary>
        public void InitializeProgressBars()
        {
            customProgressBar0 = AddCustomProgressBar(pictureBox0);
            customProgressBar1 = AddCustomProgressBar(pictureBox1);
            customProgressBar2 = AddCustomProgressBar(pictureBox2);
            customProgressBar3 = AddCustomProgressBar(pictureBox3);
            customProgressBar4 = AddCustomProgressBar(pictureBox4);
            customProgressBar5 = AddCustomProgressBar(pictureBox5);
            customProgressBar6 = AddCustomProgressBar(pictureBox6);
        }

        /// <summary>
        /// Puts the pause mark on all seven rows, the look every step has before the worker reports
        /// on it.
        /// </summary>
        public void InitializePictureBoxes()
        {
            pictureBox0.Image = MapProgressStateToImage(ProgressState.Paused);
            pictureBox1.Image = MapProgressStateToImage(ProgressState.Paused);
            pictureBox2.Image = MapProgressStateToImage(ProgressState.Paused);
            pictureBox3.Image = MapProgressStateToImage(ProgressState.Paused);
            pictureBox4.Image = MapProgressStateToImage(ProgressState.Paused);
            pictureBox5.Image = MapProgressStateToImage(ProgressState.Paused);
            pictureBox6.Image = MapProgressStateToImage(ProgressState.Paused);
        }

        /// <summary>
        /// Clears the designer's placeholder "Error" text from the seven error labels. A label gets
        /// text again only when its step reports Failure.
        /// </summary>
        public void InitializeProgressLabelErrors()
        {
            labelProgressError0.Text = string.Empty;
            labelProgressError1.Text = string.Empty;
            labelProgressError2.Text = string.Empty;
            labelProgressError3.Text = string.Empty;
            labelProgressError4.Text = string.Empty;
            labelProgressError5.Text = string.Empty;
            labelProgressError6.Text = string.Empty;
        }

        /// <summary>
        /// Ends a successful run. It shows the completion dialog, with title and body from the
        /// instruction texts, unless the dialog is turned off or Quiet is set. It then closes the
        /// form when AutoCloseOnSuccess is set, or otherwise re-enables the controls for another
        /// run. The dialog is modal, so closing or re-enabling waits until the user dismisses it.
        /// </summary>
        private void ShowUpgradeCompleteMessage()
        {
            var dialogHeader = GetInstructionText(Configuration.InstructionType.UpdateCompleteTitle);
            var dialogText = GetInstructionText(Configuration.InstructionType.UpdateCompleteBody);

            if (generalSettings.FormSettings.ShowUpgradeCompleteDialog && !rootSettings.Quiet)
            {
                MessageForm messageForm = new MessageForm(dialogHeader, dialogText);
                messageForm.ShowDialog(this);
            }

            if (generalSettings.AutoCloseOnSuccess)
            {
                this.Close();
            }
            else
            {
                EnableControls(true);
            }
        }

        private void ResizeLastColumn(ListView lv)
        {
            // A width of -2 makes the list view size the last column to fill the remaining width,
            // so the message column stretches with the window.
            lv.Columns[lv.Columns.Count - 1].Width = -2;
        }

        /// <summary>
        /// Turns the window's close button and the update controls on or off together while a check
        /// or install runs. The online option is re-enabled only while _networkError is false, so
        /// after DisableOnlineUpgrade it stays off even when the other controls come back.
        /// </summary>
        private void EnableControls(bool enable)
        {
            TalviTo.SMI.Install.Bootstrapper.Models.NativeMethods.SetCloseButton(this.Handle, enable);
            buttonBrowse.Enabled = enable;
            buttonStartInstall.Enabled = enable;
            radioButtonLocalMode.Enabled = enable;
            if (!_networkError)
            {
                radioButtonCloudMode.Enabled = enable;
            }
        }

        /// <summary>
        /// Switches the form to local-package mode for the rest of the session. Setting the flag
        /// first makes later EnableControls calls skip the online option. Checking the local option
        /// raises radioButtonLocalMode_CheckedChanged, which shows the path controls and keeps the
        /// start button off until a package passes its check.
        /// </summary>
        private void DisableOnlineUpgrade()
        {
            this._networkError = true;
            this.radioButtonCloudMode.Checked = false;
            this.radioButtonCloudMode.Enabled = false;
            this.radioButtonLocalMode.Checked = true;
        }

        /// <summary>
        /// Applies a finished version check to the start button. The listed failure types disable
        /// it, and an unsupported upgrade path blocks only without Force. With no failure type, or
        /// an unsupported path under Force, nothing changes, and the button keeps the enabled state
        /// that EnableControls(true) gave it just before.
        /// </summary>
        private void CanStartUpgrade(TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState state)
        {
            if ((state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.NetworkUnavailable) ||
                (state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.UrlCheckFailure) ||
                (state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.ExceptionTriggered) ||
                (state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.BootstrapperNotSupported) ||
                ((state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.UpgradePathNotSupported) && !rootSettings.Force) ||
                (state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.PackageInvalid))
            {
                buttonStartInstall.Enabled = false;
                // Resetting the path raises textBoxLocalPath_TextChanged whenever the text
                // differs. An empty text keeps the start button disabled. Otherwise the configured
                // path is checked again; for example, a rejected browsed file is replaced by the
                // configured path, and that path is checked.
                if (rootSettings.LocalUpdatePath.Length > 0)
                {
                    textBoxLocalPath.Text = rootSettings.LocalUpdatePath;
                }
                else
                {
                    textBoxLocalPath.Text = "";
                }
                // Only network and URL failures rule out online updates. The other failures leave
                // the online option as it was.
                if ((state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.NetworkUnavailable) ||
                    (state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.UrlCheckFailure))
                {
                    DisableOnlineUpgrade();
                }
            }
        }

        /// <summary>
        /// Maps a step state to its status mark. Any state other than the four listed falls back to
        /// the pause mark, the same as Paused.
        /// </summary>
        private Bitmap MapProgressStateToImage(TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState state)
        {
            if (state == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Working)
            {
                return _busyMark;
            }
            else if (state == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Paused)
            {
                return _pauseMark;
            }
            else if (state == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Success)
            {
                return _passMark;
            }
            else if (state == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Failure)
            {
                return _failMark;
            }
            else
            {
                return _pauseMark;
            }
        }

        /// <summary>
        /// Runs on the UI thread from ProgressChanged and swaps the row's mark for the state's
        /// image. The debug log event is reused for the error message, so an exception while
        /// assigning the image is logged instead of escaping the progress handler.
        /// </summary>
        private void UpdateProgressPictureBox(TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState state)
        {
            var logEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs
            {
                LogLevel = Microsoft.Extensions.Logging.LogLevel.Debug,
                Message = $"{state.ProgressState}: Updating image for progress {state.ProgressType}"
            };

            logEventAdapter.LogEvent(logEvent);

            var picBox = GetProgressPictureBox(state.ProgressType);
            var image = MapProgressStateToImage(state.ProgressState);

            if (image != null)
            {
                try
                {
                    picBox.Image = image;
                }
                catch (Exception e)
                {
                    logEvent.Message = $"{state.ProgressState}: Error accessing  bitmap RawFormat. {e.Message}";
                    logEventAdapter.LogEvent(logEvent);
                }
            }
        }

        /// <summary>
        /// Shows the failure reason next to the step only for a Failure state. Working and Success
        /// clear the label, so a step that starts again loses its old error. The InvokeRequired
        /// branch posts the change when the call arrives off the UI thread.
        /// </summary>
        private void UpdateProgressErrorLabel(TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState state)
        {
            string error = "";

            if (state.ProgressState == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Failure)
            {
                error = state.FailureReason;
            }

            var label = GetProgressErrorLabel(state.ProgressType);
            if (label.InvokeRequired)
            {
                label.BeginInvoke(new MethodInvoker(() => label.Text = error));
            }
            else
            {
                label.Text = error;
            }
        }

        /// <summary>
        /// Bar counterpart of UpdateProgressPictureBox. Failure and Success switch the bar to its
        /// end looks, Working starts the marquee, and any other state re-initializes the bar.
        /// </summary>
        private void UpdateProgressBar(TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState state)
        {
            var progressBar = GetProgressBar(state.ProgressType);

            if (state.ProgressState == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Failure)
            {
                progressBar.FailureState();
            }
            else if (state.ProgressState == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Success)
            {
                progressBar.SuccessState();
            }
            else if (state.ProgressState == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Working)
            {
                progressBar.IsMarquee = true;
            }
            else
            {
                progressBar.Initialize();
            }
        }

        /// <summary>
        /// Starts the upgrade pass unless the install worker is already running; in that case only
        /// the log entry is written. The state carries the serial number, the selected mode and the
        /// package path, all read from the controls now, so the worker thread does not touch the
        /// controls.
        /// </summary>
        private void StartBackgroundWorkers()
        {
            var logEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs();
            logEvent.Message = "User started upgrade";
            logEventAdapter.LogEvent(logEvent, listViewEvents);

            if (!backgroundWorkerInstall.IsBusy)
            {
                var uiState = new TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState
                {
                    InstallCategory = TalviTo.SMI.Common.ServiceAdapters.Models.InstallCategoryType.Upgrade,
                    SerialNumber = instrumentSettings.InstrumentSN,
                    UpgradeMode = GetSelectedUpgradeMode(),
                    LocalPackageFile = GetSelectedPackageFile(),
                };

                // Only the indicator set created on Load is reset, so old marks, bars and errors
                // from a previous run disappear before the new one starts.
                if (generalSettings.FormSettings.UsePictureBoxProgress)
                {
                    InitializePictureBoxes();
                }
                else
                {
                    ResetProgressBars();
                }

                InitializeProgressLabelErrors();

                // The state object becomes the worker's argument. backgroundWorkerInstall_DoWork
                // reads the run's inputs from it rather than from the controls.
                backgroundWorkerInstall.RunWorkerAsync(uiState);
            }
        }

        /// <summary>
        /// Logs the request and asks a running install worker to cancel. An idle worker is left
        /// alone.
        /// </summary>
        private void CancelBackgroundWorkers()
        {
            var logEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs();
            logEvent.Message = "User cancelled upgrade";
            logEventAdapter.LogEvent(logEvent, listViewEvents);

            if (backgroundWorkerInstall.IsBusy)
            {
                backgroundWorkerInstall.CancelAsync();
            }
        }

        /// <summary>
        /// Resets the latest version to the placeholder and posts the label update through
        /// BeginInvoke, so the UI message queue applies it after the current handler returns.
        /// </summary>
        private void DefaultLatestVersionLabel()
        {
            _versionLatest = szLatestVersionDefault;
            labelVersionLatestValue.BeginInvoke(new MethodInvoker(() => labelVersionLatestValue.Text = _versionLatest));
        }

        /// <summary>
        /// Looks up an instruction text by the enum member's name. For example,
        /// InstructionType.LocalUpdate reads the entry keyed "LocalUpdate", so every instruction
        /// type this form uses needs an entry in generalSettings.Instructions.
        /// </summary>
        private string GetInstructionText(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType instructionType)
        {
            return generalSettings.Instructions[instructionType.ToString()].Text;
        }

        /// <summary>
        /// With no arguments this hides the package-path controls and shows the online
        /// instructions. Local mode passes LocalUpdate and true to show them.
        /// </summary>
        private void UpdateOptionControls(
            TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType instructionType = TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.OnlineUpdate,
            bool visible = false)
        {
            labelLocalPath.Visible = visible;
            textBoxLocalPath.Visible = visible;
            buttonBrowse.Visible = visible;
            labelUpdateInstructions.Text = GetInstructionText(instructionType);
        }

        /// <summary>
        /// Builds the package picker. Title, filter and default extension come from the instruction
        /// texts, and the dialog opens in the downloads folder from installPackageAdapter. When
        /// that folder is null, the adapter's error is logged and the configured fallback directory
        /// is used instead. The caller owns the returned dialog and disposes it.
        /// </summary>
        private OpenFileDialog CreateOpenFileDialog()
        {
            var logEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs();

            var openFileDialog = new OpenFileDialog();
            openFileDialog.Title = GetInstructionText(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.PackageBrowseTitle);

            var initialDirectory = installPackageAdapter.GetDownloadsPath();

            if (initialDirectory == null)
            {
                logEvent.SetupError(installPackageAdapter.Error);
                logEventAdapter.LogEvent(logEvent, listViewEvents);
                initialDirectory = GetInstructionText(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.PackageBrowseInitialDirectory);
            }
            logEvent.SetupInformation("Initial browse directory for installer package: " + initialDirectory);
            logEventAdapter.LogEvent(logEvent, listViewEvents);

            openFileDialog.InitialDirectory = initialDirectory;
            openFileDialog.Filter = GetInstructionText(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.PackageBrowseFilter);
            openFileDialog.DefaultExt = GetInstructionText(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.PackageBrowseDefaultExt);
            openFileDialog.Multiselect = false;
            return openFileDialog;
        }

        /// <summary>
        /// Anything other than the local option being checked counts as Online, including the case
        /// where neither option is checked.
        /// </summary>
        private TalviTo.SMI.Common.ServiceAdapters.Models.UpgradeMode GetSelectedUpgradeMode()
        {
            if (radioButtonLocalMode.Checked)
            {
                return TalviTo.SMI.Common.ServiceAdapters.Models.UpgradeMode.Local;
            }
            else
            {
                return TalviTo.SMI.Common.ServiceAdapters.Models.UpgradeMode.Online;
            }
        }

        /// <summary>
        /// Returns the path text even in Online mode; the install state carries it either way.
        /// </summary>
        private string GetSelectedPackageFile()
        {
            return textBoxLocalPath.Text;
        }

        /// <summary>
        /// Positions the window inside the working area of the screen it is on. A centred axis uses
        /// ((area size - window size) / 2) + area offset, so a 1920 x 1040 area at (0, 0) and an
        /// 800 x 744 window give Center at (560, 148). Edge positions align the window's edge with
        /// the area's edge. A value not listed leaves x and y at 0.
        /// </summary>
        private void MoveWindow(TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition windowPositionType = TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.Center)
        {
            var screenRect = Screen.GetWorkingArea(this);
            var x = 0;
            var y = 0;
            switch (windowPositionType)
            {
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.TopRight:
                    x = screenRect.Right - this.Width;
                    y = screenRect.Top;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.TopLeft:
                    x = screenRect.Left;
                    y = screenRect.Top;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.TopCenter:
                    x = ((screenRect.Width - this.Width) / 2) + screenRect.Left;
                    y = screenRect.Top;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.BottomRight:
                    x = screenRect.Right - this.Width;
                    y = screenRect.Bottom - this.Height;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.BottomLeft:
                    x = screenRect.Left;
                    y = screenRect.Bottom - this.Height;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.BottomCenter:
                    x = ((screenRect.Width - this.Width) / 2) + screenRect.Left;
                    y = screenRect.Bottom - this.Height;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.Center:
                    x = ((screenRect.Width - this.Width) / 2) + screenRect.Left;
                    y = ((screenRect.Height - this.Height) / 2) + screenRect.Top;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.CenterRight:
                    x = screenRect.Right - this.Width;
                    y = ((screenRect.Height - this.Height) / 2) + screenRect.Top;
                    break;
                case TalviTo.SMI.Install.Bootstrapper.Configuration.WindowPosition.CenterLeft:
                    x = screenRect.Left;
                    y = ((screenRect.Height - this.Height) / 2) + screenRect.Top;
                    break;
            }

            Location = new Point(x, y);
        }

        /// <summary>
        /// Overlays a new progress bar on the given picture box, with the same size and location.
        /// BringToFront places it above the picture box, so the bar rather than the image is seen.
        /// </summary>
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar AddCustomProgressBar(PictureBox pictureBox)
        {
            int pictureBoxLocationX = pictureBox.Location.X;
            int pictureBoxLocationY = pictureBox.Location.Y;
            int pictureBoxWidth = pictureBox.Width;
            int pictureBoxHeight = pictureBox.Height;

            var progressBar = new TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar
            {
                Size = new Size(pictureBoxWidth, pictureBoxHeight),
                Location = new Point(pictureBoxLocationX, pictureBoxLocationY),
            };
            // Added to Panel1, where the picture boxes live, so the copied location is in the same
            // coordinates.
            splitContainer1.Panel1.Controls.Add(progressBar);
            progressBar.BringToFront();

            progressBar.Initialize();
            return progressBar;
        }

        /// <summary>
        /// Reads the settings again, builds the indicator set and titles the window as the
        /// instruction title plus the bootstrapper version. For example, "Installer" and "1.2.3"
        /// give "Installer - 1.2.3". The splash screen is closed in finally, so it goes away even
        /// when this setup throws.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                instrumentSettings = instrumentSettingsManagement.Read();
                InitializeControls();
                var bootVersion = Program.GetBootstrapperVersion();
                var bootTitle = GetInstructionText(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.BootstrapperTitle);
                this.Text = bootTitle + " - " + bootVersion;
            }
            finally
            {
                Program.CloseSplashScreen();
            }
        }

        private void Mainform_Shown(object sender, System.EventArgs e)
        {
            // In quiet mode the upgrade starts as soon as the form is shown, or when the version
            // check that is running completes, with controls disabled so it cannot be started twice.
            if (rootSettings.Quiet)
            {
                this.EnableControls(false);
                // Waiting for a busy check matters because ApplyUpdates targets _versionLatest,
                // which that check is still filling in.
                _quietUpgradePending = backgroundWorkerVersionCheck.IsBusy;
                if (!_quietUpgradePending)
                {
                    this.StartBackgroundWorkers();
                }
            }
        }

        /// <summary>
        /// Fills the System Information labels and picks the update mode whenever visibility
        /// changes. Local mode that allows software updates but not online ones, or a preset
        /// LocalUpdatePath, forces local mode. Otherwise the controls are disabled and an online
        /// version check starts, and its completion re-enables them. The window then moves to the
        /// configured start position.
        /// </summary>
        private void MainForm_VisibleChanged(object sender, EventArgs e)
        {
            // Invoke is safe if label is in the parent control
            labelEnvironmentValue.BeginInvoke(new MethodInvoker(() => labelEnvironmentValue.Text = _environment));
            labelVersionValue.BeginInvoke(new MethodInvoker(() => labelVersionValue.Text = _versionCurrent));
            labelVersionLatestValue.BeginInvoke(new MethodInvoker(() => labelVersionLatestValue.Text = _versionLatest));
            labelComputerNameValue.BeginInvoke(new MethodInvoker(() => labelComputerNameValue.Text = _computerName));
            labelSerialNumberValue.BeginInvoke(new MethodInvoker(() => labelSerialNumberValue.Text = instrumentSettings.InstrumentSN));
            labelConfigurationTypeValue.BeginInvoke(new MethodInvoker(() => labelConfigurationTypeValue.Text = _configurationType));

            // Default to CloudMode unless the machine isn't configured (AtoMx) or not accessible (Local)
            var adminSettings = localAccessSettings.AdministrationSettings;
            if (localAccessSettings.EnableLocalMode &&
                adminSettings.EnableSoftwareUpdate &&
                !adminSettings.EnableOnlineSoftwareUpdate)
            {
                // Local mode with an empty path. The start button stays disabled until the user
                // browses to a package that passes its check.
                DisableOnlineUpgrade();
            }
            else if (rootSettings.LocalUpdatePath.Length > 0)
            {
                // DisableOnlineUpgrade runs first so the local controls are shown. Setting the
                // path afterwards raises textBoxLocalPath_TextChanged, which starts the local
                // package check.
                DisableOnlineUpgrade();
                textBoxLocalPath.Text = rootSettings.LocalUpdatePath;
            }
            else
            {
                // The designer starts with the online option already checked, so its
                // CheckedChanged handler does not run here, and the online check is started
                // directly instead.
                EnableControls(false);
                UpdateOptionControls();
                var updateVersionCheck = new Tools.Common.ServiceAdapters.Models.UpdateVersionCheck { UpdateType = Tools.Common.ServiceAdapters.Models.UpdateType.Online };
                backgroundWorkerVersionCheck.RunWorkerAsync(updateVersionCheck);
            }

            MoveWindow(generalSettings.FormSettings.InitialWindowPosition);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaches HandleEvent from every adapter event so the adapters no longer log into
            // this form while it closes.
            UnSubscribeEvents();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            ResizeLastColumn(listViewEvents);
        }

        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Maximized)
            {
                ResizeLastColumn(listViewEvents);
            }
        }

        /// <summary>
        /// Starts the upgrade, then disables the controls. They come back through
        /// EnableControls(true) when a pass fails or when the run ends without closing the form.
        /// </summary>
        private void buttonStartInstall_Click(object sender, EventArgs e)
        {
            StartBackgroundWorkers();
            EnableControls(false);
        }

        /// <summary>
        /// Shows the package picker on a new single-threaded-apartment thread and waits for it with
        /// Join, so this handler blocks until the dialog closes. A cancelled dialog leaves zipFile
        /// null, which clears the path box. A changed path raises textBoxLocalPath_TextChanged and,
        /// through it, the local package check. The using declaration disposes the dialog after the
        /// thread has finished.
        /// </summary>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using var openFileDialog = CreateOpenFileDialog();
            string zipFile = null;
            var thread = new System.Threading.Thread(() => {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    zipFile = openFileDialog.FileName;
                }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
            textBoxLocalPath.Text = zipFile;
        }

        /// <summary>
        /// When backgroundWorkerVersionCheck_RunWorkerCompleted calls this again, the worker is
        /// idle, so the flag is cleared and the check for the path now in the box starts. For
        /// example, a path typed during a running check sets the flag, the old result is dropped,
        /// and the new path is checked.
        /// </summary>
        private void textBoxLocalPath_TextChanged(object sender, EventArgs e)
        {
            // An empty path disables the start button. A non-empty one starts a local package
            // check; a path changed while a check runs is checked when that check completes.
            _localPathChanged = backgroundWorkerVersionCheck.IsBusy;
            if (textBoxLocalPath.Text.Length > 0)
            {
                if (string.IsNullOrEmpty(textBoxLocalPath.Text))
                {
                    var logEvent = logEventAdapter.MapLogEventTypeToArgs("Must select a valid update package.", TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error);
                    logEventAdapter.LogEvent(logEvent, listViewEvents);
                }
                else
                {
                    var updateVersionCheck = new Tools.Common.ServiceAdapters.Models.UpdateVersionCheck
                    {
                        UpdateType = Tools.Common.ServiceAdapters.Models.UpdateType.Local,
                        LocalPackageFile = textBoxLocalPath.Text,
                    };

                    // While a check is busy nothing starts here. The flag set above makes that
                    // check's completion call this handler again.
                    if (!backgroundWorkerVersionCheck.IsBusy)
                    {
                        backgroundWorkerVersionCheck.RunWorkerAsync(updateVersionCheck);
                        // Controls stay disabled until the local check completes and
                        // CanStartUpgrade decides about the start button.
                        EnableControls(false);
                    }
                }
            }
            else
            {
                // An empty path cannot be installed, so the start button is turned off without
                // running a check.
                buttonStartInstall.Enabled = false;
            }
        }

        /// <summary>
        /// Acts only for the option becoming checked, because CheckedChanged also fires for the
        /// option being cleared. Switching to local mode drops the latest version found earlier and
        /// keeps the start button off until a package passes the local check. The path box keeps
        /// any earlier text.
        /// </summary>
        private void radioButtonLocalMode_CheckedChanged(object sender, EventArgs e)
        {
            if (!radioButtonLocalMode.Checked)
            {
                return;
            }

            DefaultLatestVersionLabel();
            buttonStartInstall.Enabled = false;

            UpdateOptionControls(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.LocalUpdate, true);
        }

        /// <summary>
        /// Switching to online mode resets the latest version, disables the controls and hides the
        /// path controls, then starts an online check. If a check is already running, none is
        /// queued; the controls return when that check completes, and its own result is applied.
        /// </summary>
        private void radioButtonCloudMode_CheckedChanged(object sender, EventArgs e)
        {
            if (!radioButtonCloudMode.Checked)
            {
                return;
            }

            DefaultLatestVersionLabel();
            EnableControls(false);
            UpdateOptionControls();

            var updateVersionCheck = new Tools.Common.ServiceAdapters.Models.UpdateVersionCheck { UpdateType = Tools.Common.ServiceAdapters.Models.UpdateType.Online };
            if (!backgroundWorkerVersionCheck.IsBusy)
            {
                backgroundWorkerVersionCheck.RunWorkerAsync(updateVersionCheck);
            }
        }

        /// <summary>
        /// Runs on the install worker thread and chains the steps of one pass. Upgrade runs
        /// PreInstall, then, unless this is a clean install, CloseBrowser (if configured) and
        /// StopServices, then ApplyUpdates if the last step succeeded. Install runs PostInstall,
        /// then StartServices and LaunchBrowser. The state of the last step run, tagged with the
        /// pass category, becomes e.Result for RunWorkerCompleted.
        /// </summary>
        private void backgroundWorkerInstall_DoWork(object sender, DoWorkEventArgs e)
        {
            var workState = (TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState)e.Argument;
            var bw = sender as BackgroundWorker;
            var doWorkState = new TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState();

            doWorkState.SetWorkState($"Initiating installation {workState.InstallCategory} process",
                TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.Bootstrapper,
                default(TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState));

            // This first report uses the Bootstrapper type, which
            // backgroundWorkerInstall_ProgressChanged ignores, so no indicator row changes yet.
            bw.ReportProgress(0, doWorkState);

            // workState is reused for every step. Only ProgressType changes, while the serial
            // number, mode and package path carry through.
            workState.ProgressState = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Working;

            if (workState.InstallCategory == TalviTo.SMI.Common.ServiceAdapters.Models.InstallCategoryType.Upgrade)
            {
                workState.ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstall;
                doWorkState = DoWorkStep(workState, bw);
                if (doWorkState.InstallResult.Result)
                {
                    if (preInstallSettings.CloseBrowser && !_isCleanInstall)
                    {
                        workState.ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallCloseBrowser;
                        // This result is replaced by the stop-services step that follows it in
                        // this branch whenever this step runs. Only the stop-services result
                        // therefore decides whether updates are applied.
                        doWorkState = DoWorkStep(workState, bw);
                    }

                    // On a clean install neither this step nor close-browser runs. doWorkState
                    // still holds PreInstall's successful result, so ApplyUpdates proceeds, and
                    // rows 1 and 2 keep their pause mark.
                    if (!_isCleanInstall)
                    {
                        workState.ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallStopServices;
                        doWorkState = DoWorkStep(workState, bw);
                    }

                    if (doWorkState.InstallResult.Result)
                    {
                        workState.ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.ApplyUpdates;
                        doWorkState = DoWorkStep(workState, bw);
                    }
                }
            }
            else if (workState.InstallCategory == TalviTo.SMI.Common.ServiceAdapters.Models.InstallCategoryType.Install)
            {
                // This pass is started by backgroundWorkerInstall_RunWorkerCompleted after a
                // successful Upgrade pass, with the telemetry choice filled in.
                workState.ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstall;
                doWorkState = DoWorkStep(workState, bw);
                if (doWorkState.InstallResult.Result)
                {
                    workState.ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallStartServices;
                    doWorkState = DoWorkStep(workState, bw);
                    // Launching the browser runs even when starting services failed. The browser
                    // step's result is the one reported for the pass.
                    workState.ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallLaunchBrowser;
                    doWorkState = DoWorkStep(workState, bw);
                }
            }

            // Copied onto the final state so RunWorkerCompleted can tell the two passes apart.
            doWorkState.InstallCategory = workState.InstallCategory;
            e.Result = doWorkState;
        }

        /// <summary>
        /// Runs one step synchronously on the worker thread and returns its state. It reports
        /// Working at 0% before the step and Success or Failure at 100% after it. Each report goes
        /// out both as a BootstrapperEvent for the log and through ReportProgress for the UI row.
        /// An exception from the adapter becomes a failed result carrying its message, so the chain
        /// in DoWork sees a failure instead of the worker ending.
        /// </summary>
        private TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState DoWorkStep(TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState doWorkArgs, BackgroundWorker bw)
        {
            var message = "";
            TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType logType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Information;
            var state = new TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState();

            message = $"{doWorkArgs.ProgressType} start";
            state.SetWorkState(
                message,
                doWorkArgs.ProgressType,
                TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Working);
            bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);
            bw.ReportProgress(0, state);

            try
            {
                switch (doWorkArgs.ProgressType)
                {
                    case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstall:
                        // GetAwaiter().GetResult() rethrows the adapter's own exception. The
                        // .Result calls in other cases wrap it in an AggregateException, whose
                        // message then becomes the failure reason.
                        state.InstallResult = bootStrapperAdapter.PreInstallation(
                            doWorkArgs.SerialNumber,
                            doWorkArgs.UpgradeMode).GetAwaiter().GetResult();
                        break;

                    case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallCloseBrowser:
                        state.InstallResult = bootStrapperAdapter.CloseBrowser().Result;
                        break;

                    case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallStopServices:
                        state.InstallResult = bootStrapperAdapter.StopCosMx().GetAwaiter().GetResult();
                        break;

                    case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.ApplyUpdates:
                        // ApplyUpdates takes the latest version from the shared field set by the
                        // last version check, not from the state.
                        state.InstallResult = bootStrapperAdapter.ApplyUpdates(
                            _versionLatest,
                            generalSettings.UpdateType,
                            doWorkArgs.UpgradeMode,
                            doWorkArgs.LocalPackageFile).Result;
                        break;
                    case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstall:
                        state.InstallResult = bootStrapperAdapter.PostInstallation(
                            doWorkArgs.SerialNumber,
                            doWorkArgs.EnableTelemetry).GetAwaiter().GetResult();
                        break;

                    case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallStartServices:
                        state.InstallResult = bootStrapperAdapter.StartCosMx().Result;
                        break;

                    case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallLaunchBrowser:
                        state.InstallResult = bootStrapperAdapter.OpenBrowser().Result;
                        break;

                    // A type without a case leaves InstallResult as the new state created it.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the failure reason, which is also shown on the
                // step's error label.
                state.InstallResult.Result = false;
                state.InstallResult.FailureReason = ex.Message;
            }

            message = $"{doWorkArgs.ProgressType} complete";
            // Success or Failure depends only on InstallResult.Result. For example, ApplyUpdates
            // returning false with reason "x" produces "ApplyUpdates failed. x", logged as Error
            // and shown on row 3.
            var progressState = (state.InstallResult.Result) ? TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Success : TalviTo.SMI.Common.ServiceAdapters.Models.ProgressState.Failure;
            if (!state.InstallResult.Result)
            {
                logType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error;
                message = $"{doWorkArgs.ProgressType} failed. {state.InstallResult.FailureReason}";
            }
            state.SetWorkState(
                message,
                doWorkArgs.ProgressType,
                progressState,
                logType,
                state.InstallResult.FailureReason);
            bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);
            // The 100% report reaches backgroundWorkerInstall_ProgressChanged on the UI thread,
            // where the state's type picks the row to update.
            bw.ReportProgress(100, state);

            return state;
        }

        /// <summary>
        /// Runs on the UI thread for each step report. Reports without a state, or with the
        /// Bootstrapper type, are ignored. The rest update the step's error label and then its
        /// picture box or bar, matching the indicator set created in InitializeControls.
        /// </summary>
        private void backgroundWorkerInstall_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var state = (TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState)e.UserState;
            if (state == null)
            {
                // nothing to report
                return;
            }

            if (state.ProgressType == TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.Bootstrapper)
            {
                // nothing to do
                return;
            }

            UpdateProgressErrorLabel(state);
            if (generalSettings.FormSettings.UsePictureBoxProgress)
            {
                UpdateProgressPictureBox(state);
            }
            else
            {
                UpdateProgressBar(state);
            }
        }

        /// <summary>
        /// Decides on the UI thread what follows each pass. After an Upgrade pass the result is
        /// written through InstallResultManagement, and a write failure is only logged. Success
        /// refreshes the installed version, asks for telemetry consent when configured and not
        /// quiet, and restarts the worker for the Install pass; failure re-enables the controls.
        /// After an Install pass, failure re-enables the controls, quiet mode closes the form, and
        /// otherwise the user-action prompt and the completion message follow.
        /// </summary>
        private void backgroundWorkerInstall_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var state = (TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState)e.Result;
            if (state == null)
            {
                return;
            }

            Tools.Common.ServiceAdapters.Models.LogEventArgs logEvent;
            var installResultManager = new TalviTo.SMI.Common.Install.InstallResultManagement();
            var installResult = state.InstallResult;

            if (state.InstallCategory == TalviTo.SMI.Common.ServiceAdapters.Models.InstallCategoryType.Upgrade)
            {
                try
                {
                    // The result is written before branching on it, so a failed upgrade is
                    // recorded as well as a successful one.
                    if (!installResultManager.Write(installResult))
                    {
                        logEvent = logEventAdapter.MapLogEventTypeToArgs(installResultManager.Error, TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error);
                        logEventAdapter.LogEvent(logEvent);
                    }
                }
                catch (Exception ex)
                {
                    logEvent = logEventAdapter.MapLogEventTypeToArgs("Failed to write install result file.", TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error, ex);
                    logEventAdapter.LogEvent(logEvent);
                }

                if (installResult.Result)
                {
                    // The installed version is read again because the update changed it, and the
                    // label update is posted through BeginInvoke.
                    _versionCurrent = sysInfoService.GetCosMxVersion();
                    labelVersionValue.BeginInvoke(new MethodInvoker(() => labelVersionValue.Text = _versionCurrent));

                    var enableTelemetry = false;
                    if (postInstallSettings.HealthMonitorOptInOutPrompt && !rootSettings.Quiet)
                    {
                        // OK in the consent dialog turns telemetry on. Any other result leaves it
                        // off, as does skipping the dialog.
                        var eulaForm = new EulaForm(generalSettings.ContentLocationEula);
                        if (eulaForm.ShowDialog() == DialogResult.OK)
                        {
                            enableTelemetry = true;
                        }
                        else
                        {
                            enableTelemetry = false;
                        }
                    }

                    var uiState = new TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState
                    {
                        InstallCategory = TalviTo.SMI.Common.ServiceAdapters.Models.InstallCategoryType.Install,
                        SerialNumber = instrumentSettings.InstrumentSN,
                        EnableTelemetry = enableTelemetry,
                        UpgradeMode = GetSelectedUpgradeMode(),
                        LocalPackageFile = GetSelectedPackageFile(),
                    };

                    // The worker is idle again once RunWorkerCompleted runs, so it can be
                    // restarted here. The controls stay disabled across both passes.
                    backgroundWorkerInstall.RunWorkerAsync(uiState);
                }
                else
                {
                    EnableControls(true);
                }
            }
            else if (state.InstallCategory == TalviTo.SMI.Common.ServiceAdapters.Models.InstallCategoryType.Install)
            {
                if (!installResult.Result)
                {
                    EnableControls(true);
                }
                else if (!rootSettings.Quiet)
                {
                    if (postInstallSettings.UserActionRequiredPrompt)
                    {
                        var userActionForm = new UserActionForm(logEventAdapter, cgsCesAdapter, postInstallSettings, _versionLatest, generalSettings.ContentLocationUserAction);
                        // Only OK moves on to the completion message. Any other result ends the
                        // run here with the controls still disabled.
                        if (userActionForm.ShowDialog() == DialogResult.OK)
                        {
                            ShowUpgradeCompleteMessage();
                        }
                    }
                    else
                    {
                        ShowUpgradeCompleteMessage();
                    }
                }
                else
                {
                    // Quiet mode shows no prompts and closes the form once the Install pass
                    // succeeds.
                    Close();
                }
            }
        }

        /// <summary>
        /// Maps each step type to its row in the order of the designer labels: 0 pre-install, 1
        /// close browser, 2 stop services, 3 apply updates, 4 post-install, 5 start services, 6
        /// open browser. Any other type falls back to row 0. GetProgressErrorLabel and
        /// GetProgressBar use the same mapping and must change together with this one.
        /// </summary>
        private PictureBox GetProgressPictureBox(TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType progressType)
        {
            var pictureBox = pictureBox0;
            switch (progressType)
            {
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstall:
                    pictureBox = pictureBox0;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallCloseBrowser:
                    pictureBox = pictureBox1;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallStopServices:
                    pictureBox = pictureBox2;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.ApplyUpdates:
                    pictureBox = pictureBox3;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstall:
                    pictureBox = pictureBox4;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallStartServices:
                    pictureBox = pictureBox5;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallLaunchBrowser:
                    pictureBox = pictureBox6;
                    break;
                default:
                    pictureBox = pictureBox0;
                    break;
            }
            return pictureBox;
        }

        /// <summary>
        /// Same row mapping as GetProgressPictureBox, applied to the error labels; unknown types
        /// also land on row 0.
        /// </summary>
        private Label GetProgressErrorLabel(TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType progressType)
        {
            var label = labelProgressError0;
            switch (progressType)
            {
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstall:
                    label = labelProgressError0;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallCloseBrowser:
                    label = labelProgressError1;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallStopServices:
                    label = labelProgressError2;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.ApplyUpdates:
                    label = labelProgressError3;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstall:
                    label = labelProgressError4;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallStartServices:
                    label = labelProgressError5;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallLaunchBrowser:
                    label = labelProgressError6;
                    break;
                default:
                    label = labelProgressError0;
                    break;
            }
            return label;
        }

        /// <summary>
        /// Same row mapping for the overlaid bars. The returned field is null unless
        /// InitializeProgressBars ran, which happens only when UsePictureBoxProgress is off.
        /// </summary>
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar GetProgressBar(TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType progressType)
        {
            var progressBar = customProgressBar0;
            switch (progressType)
            {
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstall:
                    progressBar = customProgressBar0;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallCloseBrowser:
                    progressBar = customProgressBar1;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PreInstallStopServices:
                    progressBar = customProgressBar2;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.ApplyUpdates:
                    progressBar = customProgressBar3;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstall:
                    progressBar = customProgressBar4;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallStartServices:
                    progressBar = customProgressBar5;
                    break;
                case TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.PostInstallLaunchBrowser:
                    progressBar = customProgressBar6;
                    break;
                default:
                    progressBar = customProgressBar0;
                    break;
            }
            return progressBar;
        }

        /// <summary>
        /// Routes the events of fifteen adapters to HandleEvent. It is called once in the
        /// constructor and paired with UnSubscribeEvents on closing, so any adapter added here must
        /// also be removed there.
        /// </summary>
        private void SubscribeEvents()
        {
            bootStrapperAdapter.BootstrapperEvent.EventOccurred += HandleEvent;
            stateServiceAdapter.StateServiceEvent.EventOccurred += HandleEvent;
            gatherLogsAdapter.GatherLogsEvent.EventOccurred += HandleEvent;
            telemetryServiceAdapter.SplunkEvent.EventOccurred += HandleEvent;
            chromePathFinderAdapter.ChromeEvent.EventOccurred += HandleEvent;
            databaseAdapter.DatabaseEvent.EventOccurred += HandleEvent;
            migrateAtoMxConnectionAdapter.MigrateAtoMxConnectionEvent.EventOccurred += HandleEvent;
            localConfigAdapter.LocalConfigDependencyEvent.EventOccurred += HandleEvent;
            windowsServiceAdapter.ToggleServicesEvent.EventOccurred += HandleEvent;
            installPackageAdapter.InstallPackageEvent.EventOccurred += HandleEvent;
            batchAdapter.BatchEvent.EventOccurred += HandleEvent;
            installOnlineAdapter.InstallOnlineEvent.EventOccurred += HandleEvent;
            downloadAdapter.DownloadEvent.EventOccurred += HandleEvent;
            firmwareUpdateAdapter.FirmwareUpdateEvent.EventOccurred += HandleEvent;
            nvidiaUpdateAdapter.NVidiaUpdateEvent.EventOccurred += HandleEvent;
        }

        private void UnSubscribeEvents()
        {
            // Mirror of SubscribeEvents. Removing the same method group detaches the handler added
            // there.
            bootStrapperAdapter.BootstrapperEvent.EventOccurred -= HandleEvent;
            stateServiceAdapter.StateServiceEvent.EventOccurred -= HandleEvent;
            gatherLogsAdapter.GatherLogsEvent.EventOccurred -= HandleEvent;
            telemetryServiceAdapter.SplunkEvent.EventOccurred -= HandleEvent;
            chromePathFinderAdapter.ChromeEvent.EventOccurred -= HandleEvent;
            databaseAdapter.DatabaseEvent.EventOccurred -= HandleEvent;
            migrateAtoMxConnectionAdapter.MigrateAtoMxConnectionEvent.EventOccurred -= HandleEvent;
            localConfigAdapter.LocalConfigDependencyEvent.EventOccurred -= HandleEvent;
            windowsServiceAdapter.ToggleServicesEvent.EventOccurred -= HandleEvent;
            installPackageAdapter.InstallPackageEvent.EventOccurred -= HandleEvent;
            batchAdapter.BatchEvent.EventOccurred -= HandleEvent;
            installOnlineAdapter.InstallOnlineEvent.EventOccurred -= HandleEvent;
            downloadAdapter.DownloadEvent.EventOccurred -= HandleEvent;
            firmwareUpdateAdapter.FirmwareUpdateEvent.EventOccurred -= HandleEvent;
            nvidiaUpdateAdapter.NVidiaUpdateEvent.EventOccurred -= HandleEvent;
        }

        /// <summary>
        /// Turns an adapter event into a log entry at the event's own level and drops null events.
        /// Only events flagged ShowMessageToUser also reach the event list; the rest go to the log
        /// alone.
        /// </summary>
        private void HandleEvent(TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState eventArgs)
        {
            if (eventArgs == null) return;

            var logEvent = logEventAdapter.MapLogEventTypeToArgs(eventArgs.Message, eventArgs.LogEventType);
            if (eventArgs.ShowMessageToUser)
            {
                logEventAdapter.LogEvent(logEvent, listViewEvents);
            }
            else
            {
                logEventAdapter.LogEvent(logEvent);
            }
        }

        /// <summary>
        /// Runs on the version-check worker and fills one state saying whether an upgrade may run.
        /// Local checks read the version from the package. Online checks ask for the latest version
        /// and then test its download URLs. Both then test whether this installer supports the
        /// installed version and the upgrade path, pausing _delay between messages. Every return
        /// path goes through finally, so e.Result is the state in each case.
        /// </summary>
        private void backgroundWorkerVersionCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            var updateVersionCheck = (Tools.Common.ServiceAdapters.Models.UpdateVersionCheck)e.Argument;

            var state = new TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState
            {
                ProgressType = TalviTo.SMI.Common.ServiceAdapters.Models.ProgressType.Bootstrapper,
                FailureType = TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.None,
                InstallResult = new TalviTo.SMI.Common.Install.InstallResult { Result = true },
                LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Debug,
                Message = $"Checking {updateVersionCheck.UpdateType} upgrade version compatibility",
            };

            bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);

            try
            {
                // Reset first so a failed lookup does not leave the previous check's version in
                // place.
                _versionLatest = szLatestVersionDefault;

                if (updateVersionCheck.UpdateType == Tools.Common.ServiceAdapters.Models.UpdateType.Local)
                {
                    // check package version
                    _versionLatest = installPackageAdapter.GetPackageVersion(updateVersionCheck.LocalPackageFile);
                    // A null package version marks the file as invalid. The reason gets the file
                    // path appended so the log shows which package was rejected.
                    if (_versionLatest == null)
                    {
                        _versionLatest = szLatestVersionDefault;
                        state.InstallResult.Result = false;
                        state.InstallResult.FailureReason = installPackageAdapter.Error + " " + updateVersionCheck.LocalPackageFile;
                        state.FailureType = TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.PackageInvalid;
                        state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error;
                        state.Message = installPackageAdapter.Error;
                        var logEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs { Message = state.Message, LogLevel = Microsoft.Extensions.Logging.LogLevel.Error };
                        logEventAdapter.LogEvent(logEvent);
                        return;
                    }
                }
                else
                {
                    state.Message = "Confirming network communication";
                    bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);

                    try
                    {
                        var neededSoftwareVersions =
                            bootStrapperAdapter.GetLatestVersion(generalSettings.UpdateType).GetAwaiter().GetResult();

                        // A null response keeps the placeholder, which is then what the URL check
                        // and the upgrade-path check receive.
                        if (neededSoftwareVersions != null)
                        {
                            _versionLatest = neededSoftwareVersions.Version;
                        }

                        state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Debug;
                        state.Message = "Confirming online software update resources are available";
                        bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);

                        var urlCheckResponse = networkServiceAdapter.CheckUrlsAsync(_versionLatest).GetAwaiter().GetResult();
                        // A null response counts as passing. Only a response with Result false
                        // fails the check, and each unreachable URL is logged as a warning first.
                        if (urlCheckResponse is not null && !urlCheckResponse.Result)
                        {
                            foreach (var chkResult in urlCheckResponse.UrlCheckResults)
                            {
                                if (!chkResult.IsReachable)
                                {
                                    state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Warning;
                                    state.Message = $"'{chkResult.Url}': {chkResult.ErrorCategory}.";
                                    bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);

                                    var urlLogEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs
                                    {
                                        Message = state.Message,
                                        LogLevel = Microsoft.Extensions.Logging.LogLevel.Warning,
                                    };
                                    logEventAdapter.LogEvent(urlLogEvent);
                                }
                            }

                            state.InstallResult.Result = false;
                            // The configured instruction text is the failure reason.
                            // backgroundWorkerVersionCheck_RunWorkerCompleted splits it at each
                            // newline into separate event rows.
                            state.InstallResult.FailureReason = GetInstructionText(TalviTo.SMI.Install.Bootstrapper.Configuration.InstructionType.UrlCheckFailureReason);
                            state.FailureType = TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.UrlCheckFailure;
                            state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error;
                            state.Message = urlCheckResponse.Error;
                            var logEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs { Message = state.Message, LogLevel = Microsoft.Extensions.Logging.LogLevel.Error };
                            logEventAdapter.LogEvent(logEvent);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the online lookup or the URL check is reported as
                        // NetworkUnavailable, which makes CanStartUpgrade rule out online updates.
                        state.InstallResult.Result = false;
                        state.InstallResult.FailureReason = ex.Message + ". Possible correction is to check network connection and relaunch the installer.";
                        state.FailureType = TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.NetworkUnavailable;
                        state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error;
                        state.Message = ex.Message + ". Possible correction is to check network connection and relaunch the installer.";
                        var logEvent = new Tools.Common.ServiceAdapters.Models.LogEventArgs { Message = state.Message, LogLevel = Microsoft.Extensions.Logging.LogLevel.Error };
                        logEventAdapter.LogEvent(logEvent);
                        return;
                    }
                }

                state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Information;
                state.Message = "Checking if the installer supports the current installed version";
                bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);
                // Pauses only this worker thread. With a _delay of 3000 ms, a fully supported
                // check waits about 9 s in total across its three pauses.
                Task.Delay(_delay).Wait();

                var szCurrentVersion = sysInfoService.GetCosMxVersion();
                // Passes the configured supported versions and the SupportAllVersions flag
                // together with the installed version. On failure, the error text comes from
                // sysInfoService.
                state.InstallResult.Result = sysInfoService.IsBootstrapperSupported(generalSettings.SupportedVersions, szCurrentVersion, generalSettings.SupportAllVersions);
                if (!state.InstallResult.Result)
                {
                    state.InstallResult.FailureReason = sysInfoService.Error;
                    state.FailureType = TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.BootstrapperNotSupported;
                    state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error;
                    state.Message = sysInfoService.Error;
                }
                else
                {
                    state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Information;
                    state.Message = "Checking if the installer supports the current upgrade path";
                    bootStrapperAdapter.BootstrapperEvent.TriggerEvent(state);
                    Task.Delay(_delay).Wait();

                    state.InstallResult.Result = sysInfoService.IsUpgradeSupported(_versionLatest, szCurrentVersion, updateVersionCheck.UpdateType);
                    // With Force set, a failed path check leaves Result false but records no
                    // failure type, so CanStartUpgrade does not block the start button.
                    if (!state.InstallResult.Result && !rootSettings.Force)
                    {
                        state.InstallResult.FailureReason = sysInfoService.Error;
                        if (updateVersionCheck.UpdateType == Tools.Common.ServiceAdapters.Models.UpdateType.Local)
                        {
                            state.InstallResult.FailureReason = sysInfoService.Error + " " + updateVersionCheck.LocalPackageFile;
                        }
                        state.FailureType = TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.UpgradePathNotSupported;
                        state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error;
                        state.Message = sysInfoService.Error;
                    }

                    Task.Delay(_delay).Wait();
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the online block are reported as ExceptionTriggered, which
                // blocks the start button. For local checks the package path is appended to the
                // reason.
                state.InstallResult.Result = false;
                state.InstallResult.FailureReason = ex.Message ?? "";
                if (updateVersionCheck.UpdateType == Tools.Common.ServiceAdapters.Models.UpdateType.Local)
                {
                    state.InstallResult.FailureReason = ex.Message + " " + updateVersionCheck.LocalPackageFile;
                }
                state.FailureType = TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.ExceptionTriggered;
                state.LogEventType = TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Error;
                state.Message = ex.Message ?? "";
            }
            finally
            {
                e.Result = state;
            }
        }

        /// <summary>
        /// Writes each reported state's message to the event list at the state's own level,
        /// ignoring reports without a state.
        /// </summary>
        private void backgroundWorkerVersionCheck_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var state = (TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState)e.UserState;
            if (state is null)
            {
                return;
            }

            var logEvent = logEventAdapter.MapLogEventTypeToArgs(state.Message, state.LogEventType);
            logEventAdapter.LogEvent(logEvent, listViewEvents);
        }

        /// <summary>
        /// Applies a finished check on the UI thread. It re-enables the controls, drops the result
        /// if the path changed meanwhile, logs the outcome, shows the latest version, lets
        /// CanStartUpgrade block the start button, and then starts a pending quiet upgrade.
        /// EnableControls(true) runs before CanStartUpgrade, so a blocking failure turns the start
        /// button off again.
        /// </summary>
        private void backgroundWorkerVersionCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EnableControls(true);

            // The path changed while the check ran: its result is stale, the new path is checked.
            if (_localPathChanged)
            {
                textBoxLocalPath_TextChanged(textBoxLocalPath, EventArgs.Empty);
                return;
            }

            var state = (TalviTo.SMI.Common.ServiceAdapters.Models.DoWorkState)e.Result;
            if (state is null)
            {
                return;
            }

            Tools.Common.ServiceAdapters.Models.LogEventArgs logEvent;
            if (!state.InstallResult.Result)
            {
                logEvent = logEventAdapter.MapLogEventTypeToArgs(state.InstallResult.FailureReason, state.LogEventType);
                if(state.FailureType == TalviTo.SMI.Common.ServiceAdapters.Models.FailureType.UrlCheckFailure)
                {
                    // A URL failure reason may span several lines, and each line becomes its own
                    // event row; a two-line reason gives two rows.
                    var failureReasonLines = state.InstallResult.FailureReason.Split('\n');
                    foreach (var line in failureReasonLines)
                    {
                        logEvent = logEventAdapter.MapLogEventTypeToArgs(line, state.LogEventType);
                        logEventAdapter.LogEvent(logEvent, listViewEvents);
                    }
                }
                else
                {
                    logEventAdapter.LogEvent(logEvent, listViewEvents);
                }
            }
            else
            {
                logEvent = logEventAdapter.MapLogEventTypeToArgs("Upgrade compatibility check passed", TalviTo.SMI.Common.ServiceAdapters.Models.LogEventType.Debug);
                logEventAdapter.LogEvent(logEvent, listViewEvents);
            }

            // Shows the version found, or the placeholder, now that the worker has finished
            // writing _versionLatest.
            labelVersionLatestValue.BeginInvoke(new MethodInvoker(() => labelVersionLatestValue.Text = _versionLatest));
            CanStartUpgrade(state);

            // The pending quiet upgrade starts whatever the check's outcome. The controls are
            // disabled again first, because EnableControls(true) ran above.
            if (_quietUpgradePending)
            {
                _quietUpgradePending = false;
                EnableControls(false);
                StartBackgroundWorkers();
            }
        }
    }
}
