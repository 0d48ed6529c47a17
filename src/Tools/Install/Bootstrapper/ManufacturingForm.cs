/*
 * Runs a Windows Forms setup window that takes an instrument serial number and a package file
 * path, checks the package, and then prepares the machine. Picking a file starts a validation
 * background worker. The submit button starts a second worker that calls the adapters' setup steps
 * in a fixed order, stops at the first failure, and reboots on success. Each adapter's progress
 * event goes through HandleEvent into AddLogEntry, which adds the newest row at the top of the
 * list view and also writes to the ILogger. While a worker runs, EnableControls(false) clears
 * _closeAllowed, and FormClosing cancels any close attempt.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Common.ServiceAdapters.Events;
using TalviTo.SMI.Common.ServiceAdapters.GatherLogs;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Install.Bootstrapper.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ManufacturingAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter;

namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    /// <summary>
    /// Main manufacturing form
    /// </summary>
    public partial class ManufacturingForm : Form
    {
        private string _computerName = Environment.MachineName;
        /// <summary>
        /// Checked in FormClosing to decide whether a close may proceed. EnableControls sets it to
        /// false while a worker runs and back to true when the worker completes. AllowClose also
        /// sets it to true.
        /// </summary>
        private bool _closeAllowed = true;
        /// <summary>
        /// This text is only displayed, in the serial label and in the invalid-serial message.
        /// Whether a serial is accepted is decided by _changeSerialNumberAdapter.IsMatch, so
        /// editing this string does not change validation.
        /// </summary>
        private string _serialNumberFormat = "YYMMHNNNN";

        private readonly ILogger<ManufacturingForm> _logger;
        private readonly IManufacturingAdapter _manufacturingAdapter;
        private readonly IChangeSerialNumberAdapter _changeSerialNumberAdapter;
        private readonly IGatherLogsAdapter _gatherLogsAdapter;
        private readonly IInstallPackageAdapter _installPackageAdapter;
        private readonly IWindowsServiceAdapter _windowsServiceAdapter;
        private readonly IFirmwareUpdateAdapter _firmwareUpdateAdapter;
        private readonly GeneralSettings _generalSettings;
        private readonly ManufacturingSettings _manufacturingSettings;
        private readonly ISystemInformation _sysInfoService;
        private readonly IInstrumentSettingsManagement _instrumentSettingsManagement;

        private Label instructionLabel;
        private TableLayoutPanel tableLayoutPanel;
        private FlowLayoutPanel submitPanel;
        private FlowLayoutPanel versionPanel;
        private Label cosMxLabelName;
        private Label cosMxLabelValue;
        private ListView listView;
        private ContextMenuStrip logListContextMenu;
        private ToolStripMenuItem clearEventsItem;
        private ToolStripMenuItem openLogItem;
        private ToolStripMenuItem openInstrumentSettingsItem;
        private ToolStripMenuItem openDashSettingsItem;
        private ToolStripMenuItem openAtoMxConnectionSettingsItem;
        private ImageList imageList;

        private TextBox serialTextBox;
        private Button submitButton;
        private Label serialLabel;
        private FlowLayoutPanel fileInputPanel;
        private Label fileLabel;
        private TextBox selectedFileTextBox;
        private Button browseButton;
        /// <summary>
        /// Takes the chosen file path as its argument. Its result is either a
        /// PacakgeValidationResult or the Exception that was caught.
        /// </summary>
        private BackgroundWorker _fileValidationWorker;
        /// <summary>
        /// Takes a UserInputResult as its argument and runs the full setup sequence. Its result is
        /// a PacakgeValidationResult or a caught Exception.
        /// </summary>
        private BackgroundWorker _fileExtractionWorker;
        private const int MF_BYCOMMAND = 0x00000000;
        private const int MF_GRAYED = 0x00000001;
        private const int MF_ENABLED = 0x00000000;
        private const int SC_CLOSE = 0xF060;
        /// <summary>
        /// Provides the local and config directories that are combined into the settings file paths
        /// opened from the context menu.
        /// </summary>
        private Constants _constants = new Constants();

        // Constructor
        public ManufacturingForm(
            ILogger<ManufacturingForm> logger,
                IManufacturingAdapter manufacturingAdapter,
                    IChangeSerialNumberAdapter changeSerialNumberAdapter,
                        IInstallPackageAdapter installPackageAdapter,
                            IGatherLogsAdapter gatherLogsAdapter,
                                IWindowsServiceAdapter windowsServiceAdapter,
                                    IFirmwareUpdateAdapter firmwareUpdateAdapter,
                                        IInstrumentSettingsManagement instrumentSettingsManagement,
                                            ISystemInformation sysInfoService,
                                                IOptions<GeneralSettings> generalSettings,
                                                    IOptions<ManufacturingSettings> manufacturingSettings)
        {
            // The settings must be stored before InitializeComponent runs, because it reads the
            // icon path from _manufacturingSettings. Each IOptions Value is read once here, so
            // this form does not see later changes to the settings.
            _logger = logger;
            _changeSerialNumberAdapter = changeSerialNumberAdapter;
            _manufacturingAdapter = manufacturingAdapter;
            _installPackageAdapter = installPackageAdapter;
            _gatherLogsAdapter = gatherLogsAdapter;
            _windowsServiceAdapter = windowsServiceAdapter;
            _firmwareUpdateAdapter = firmwareUpdateAdapter;
            _instrumentSettingsManagement = instrumentSettingsManagement;
            _sysInfoService = sysInfoService;
            _generalSettings = generalSettings.Value;
            _manufacturingSettings = manufacturingSettings.Value;

            // The controls are built before SubscribeEvents so that listView exists when the first
            // adapter event reaches AddLogEntry.
            InitializeComponent();
            SubscribeEvents();
        }

        /// <summary>
        /// Windows user32 imports: one gets a window's system menu, one enables or grays an item in
        /// it, and one redraws the menu bar.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", EntryPoint = "EnableMenuItem")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        [DllImport("user32.dll", EntryPoint = "DrawMenuBar")]
        private static extern bool DrawMenuBar(IntPtr hWnd);

        // Method go initialize the form
        internal void InitializeComponent()
        {
            // Set the title text
            Text = "CosMx Instrument Manufacturing Setup";

            // Size form
            Width = 900;
            Height = 850;
            StartPosition = FormStartPosition.CenterScreen;

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;

            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = true;
            StartPosition = FormStartPosition.CenterScreen;

            // Add custom event handlers
            Shown += new EventHandler(ManufacturingForm_Shown);
            FormClosing += new FormClosingEventHandler(ManufacturingForm_FormClosing);
            ResizeEnd += new EventHandler(ManufacturingForm_ResizeEnd);
            Resize += new EventHandler(ManufacturingForm_Resize);
            VisibleChanged += new EventHandler(ManufacturingForm_VisibleChanged);
            Load += new EventHandler(ManufacturingForm_Load);

            // Set form icon
            Icon = new Icon(_manufacturingSettings.AssetPaths.IconPathFile);

            // Create Worker
            _fileValidationWorker = new BackgroundWorker();
            _fileValidationWorker.DoWork += FileValidationWorker_DoWork;
            _fileValidationWorker.RunWorkerCompleted += FileValidationWorker_RunWorkerCompleted;

            // Create Worker
            _fileExtractionWorker = new BackgroundWorker();
            _fileExtractionWorker.DoWork += FileExtractionWorker_DoWork;
            _fileExtractionWorker.RunWorkerCompleted += FileExtractionWorker_RunWorkerCompleted;

            // Create Images for the Listview
            imageList = new ImageList();
            var dpiScale = DeviceDpi / 96f;
            var scaledSize = (int)(16f * dpiScale);
            imageList.ImageSize = new Size(scaledSize, scaledSize);
            imageList.Images.Add("Information", SystemIcons.Information.ToBitmap());
            imageList.Images.Add("Warning", SystemIcons.Warning.ToBitmap());
            imageList.Images.Add("Error", SystemIcons.Error.ToBitmap());

            // Create a TableLayoutPanel
            tableLayoutPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 3,
                Padding = new Padding(10)
            };
            tableLayoutPanel.RowCount = 8;
            tableLayoutPanel.RowStyles.Clear();
            for (int i = 0; i < tableLayoutPanel.RowCount; i++)
            {
                tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Create a label
            instructionLabel = new Label
            {
                Font = new Font(DefaultFont.FontFamily, 11.0f, FontStyle.Bold),
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                Size = new Size(200, 150)
            };

            instructionLabel.Text = $"1. Enter a instrument serial number{Environment.NewLine}";
            instructionLabel.Text += $"2. Select a local update package{Environment.NewLine}";
            instructionLabel.Text += "3. Click 'Start Installation' to begin procedure";

            // Version Panel
            versionPanel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 0, 0, 5),
            };

            // CosMx Version
            cosMxLabelName = new Label
            {
                Text = "CosMx Version:",
                Font = new Font(DefaultFont, FontStyle.Bold),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(0, 10, 0, 5),
            };
            cosMxLabelValue = new Label
            {
                Text = "0.0.0.0",
                Font = new Font(DefaultFont.FontFamily, 10.0f, FontStyle.Regular),
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(0, 7, 0, 5),
            };
            versionPanel.Controls.Add(cosMxLabelName);
            versionPanel.Controls.Add(cosMxLabelValue);

            // Serial Number Input
            serialLabel = new Label
            {
                Text = $"Serial Number ({_serialNumberFormat}):",
                Font = new Font(DefaultFont, FontStyle.Bold),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft
            };
            serialTextBox = new TextBox
            {
                Width = 375,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 0, 5, 0)
            };

            // Submit Button
            submitButton = new Button
            {
                Text = "Start Installation",
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Font = new Font(DefaultFont, FontStyle.Bold), // Makes text bold
                Padding = new Padding(6, 4, 6, 4), // Adds internal space around the text
                MinimumSize = new Size(100, 30),
            };
            submitButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            submitButton.Click += new EventHandler(SubmitButton_Click);

            // File Input
            fileInputPanel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 0, 0, 5)
            };

            // File Label
            fileLabel = new Label
            {
                Text = "Specify a Local Package Update File:",
                Font = new Font(DefaultFont, FontStyle.Bold),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(0, 10, 0, 5),
            };

            // File Text Box
            selectedFileTextBox = new TextBox
            {
                Width = 600,
                ReadOnly = true,
                Anchor = AnchorStyles.Left
            };

            // File Browse Buttom
            browseButton = new Button
            {
                Text = "Browse...",
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(5, 0, 0, 0),
                Font = new Font(DefaultFont, FontStyle.Bold), // Makes text bold
                Padding = new Padding(6, 4, 6, 4), // Adds internal space around the text
                MinimumSize = new Size(100, 30),
            };
            browseButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            browseButton.Click += new EventHandler(BrowseButton_Click);

            fileInputPanel.Controls.Add(selectedFileTextBox);
            fileInputPanel.Controls.Add(browseButton);

            // UI Margin Formatting

            // instructionLabel
            instructionLabel.Margin = new Padding(10, 0, 0, 15);

            // versionPanel
            versionPanel.Margin = new Padding(10, 0, 0, 25);

            // serialLabel
            serialLabel.Margin = new Padding(10, 0, 0, 5);

            // serialTextBox
            serialTextBox.Margin = new Padding(15, 0, 10, 25);

            // fileLabel
            fileLabel.Margin = new Padding(10, 0, 0, 0);

            // selectedFileTextBox
            selectedFileTextBox.Margin = new Padding(15, 0, 10, 15);

            // browseButton
            browseButton.Margin = new Padding(15, 0, 10, 25);

            // submitButton
            submitButton.Margin = new Padding(10, 5, 0, 25);


            // Submit Panel
            submitPanel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 10, 0, 0),
            };
            submitPanel.Controls.Add(submitButton);

            // Horizontal Line
            var hLine = new Label
            {
                BorderStyle = BorderStyle.Fixed3D,
                Height = 2,
                Dock = DockStyle.Top,
                Margin = new Padding(0, 10, 0, 10),
                Width = ClientSize.Width,
            };

            // TableLayoutPanel
            int columnIndex = 0;
            int rowIndex = 0;
            int columnSpan = 2;

            tableLayoutPanel.Controls.Add(instructionLabel, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(instructionLabel, columnSpan);
            rowIndex++;

            tableLayoutPanel.Controls.Add(hLine, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(hLine, columnSpan);
            rowIndex++;

            tableLayoutPanel.Controls.Add(versionPanel, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(versionPanel, columnSpan);
            rowIndex++;

            tableLayoutPanel.Controls.Add(serialLabel, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(serialLabel, columnSpan);
            rowIndex++;

            tableLayoutPanel.Controls.Add(serialTextBox, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(serialTextBox, columnSpan);
            rowIndex++;

            tableLayoutPanel.Controls.Add(fileLabel, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(fileLabel, columnSpan);
            rowIndex++;

            tableLayoutPanel.Controls.Add(fileInputPanel, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(fileInputPanel, columnSpan);
            rowIndex++;

            tableLayoutPanel.Controls.Add(submitPanel, columnIndex, rowIndex);
            tableLayoutPanel.SetColumnSpan(submitPanel, columnSpan);

            // Create a ListView
            listView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                MultiSelect = false,
                SmallImageList = imageList
            };
            listView.Columns.Add("", scaledSize + 8, HorizontalAlignment.Center);
            listView.Columns.Add("Time", 150, HorizontalAlignment.Left);
            listView.Columns.Add("Level", 100, HorizontalAlignment.Left);
            listView.Columns.Add("Message", 500, HorizontalAlignment.Left);

            // Install ListView Menu
            logListContextMenu = new ContextMenuStrip();
            clearEventsItem = new ToolStripMenuItem("Clear Events", null, ClearEventsItem_Click);
            logListContextMenu.Items.Add(clearEventsItem);
            openLogItem = new ToolStripMenuItem("Open Log", null, OpenLogFileItem_Click);
            logListContextMenu.Items.Add(openLogItem);
            openInstrumentSettingsItem = new ToolStripMenuItem("Open Instrument Settings File", null, OpenInstrumentSettingsItem_Click);
            logListContextMenu.Items.Add(openInstrumentSettingsItem);
            openDashSettingsItem = new ToolStripMenuItem("Open Dash Settings File", null, OpenDashInstrumentSettingsItem_Click);
            logListContextMenu.Items.Add(openDashSettingsItem);
            openAtoMxConnectionSettingsItem = new ToolStripMenuItem("Open AtoMx Connection Settings File", null, OpenAtoMxConnectionSettingsItem_Click);
            logListContextMenu.Items.Add(openAtoMxConnectionSettingsItem);
            listView.ContextMenuStrip = logListContextMenu;

            // Add the ListView to the Form
            Controls.Add(listView);

            // Add the panels to the Form
            Controls.Add(tableLayoutPanel);
        }

        // Sets the close button back to an enable state
        public void AllowClose()
        {
            // This only sets the close flag. Buttons, the read-only state and the wait cursor stay
            // as they are until EnableControls is called.
            _closeAllowed = true;
        }

        // Resize the last column to the right
        private void ResizeLastColumn(ListView lv)
        {
            // In WinForms, a column width of -2 sizes the last column to fill the space that
            // remains in the list view.
            lv.Columns[^1].Width = -2;
        }

        /// <summary>
        /// Sets fixed widths of 30, 180 and 120 for the icon, time and level columns, 330 in total,
        /// and gives the message column the rest of the client width, with a minimum of 100. For
        /// example, a client width of 860 gives 530, while 400 gives 70, which is raised to 100.
        /// The final ResizeLastColumn then changes the message column to fill the remaining space.
        /// </summary>
        private void AdjustListViewColumns()
        {
            // Acts only when exactly the four columns created in InitializeComponent are present.
            if (listView.Columns.Count != 4)
            {
                return;
            }

            int iconColumnWidth = 30;
            int timeColumnWidth = 180;
            int levelColumnWidth = 120;
            int usedWidth = iconColumnWidth + timeColumnWidth + levelColumnWidth;

            int messageColumnWidth = listView.ClientSize.Width - usedWidth;
            if (messageColumnWidth < 100)
            {
                messageColumnWidth = 100;
            }

            listView.Columns[0].Width = iconColumnWidth;
            listView.Columns[1].Width = timeColumnWidth;
            listView.Columns[2].Width = levelColumnWidth;
            listView.Columns[3].Width = messageColumnWidth;
            ResizeLastColumn(listView);
        }

        // Sets the CosMx Version
        public void SetCosMxVersion(string version)
        {
            // When called from a non-UI thread, the update is queued with BeginInvoke and does not
            // wait, so the label may change after this method returns.
            if (cosMxLabelValue.InvokeRequired)
            {
                cosMxLabelValue.BeginInvoke(new MethodInvoker(() =>
                {
                    cosMxLabelValue.Text = version;
                }));
            }
            else
            {
                cosMxLabelValue.Text = version;
            }
        }

        // Sets the initial Serial Number
        public void SetInitialSerialNumber(string serial)
        {
            // Same marshalling as SetCosMxVersion. The text box can be filled from any thread, and
            // the change is asynchronous off the UI thread.
            if (serialTextBox.InvokeRequired)
            {
                serialTextBox.BeginInvoke(new MethodInvoker(() =>
                {
                    serialTextBox.Text = serial;
                }));
            }
            else
            {
                serialTextBox.Text = serial;
            }
        }

        // Enable/Disable the controls
        private void EnableControls(bool enable)
        {
            // Passing false disables both buttons, locks the serial box, shows the wait cursor and
            // blocks closing. Passing true undoes all of these. The selected-file box is always
            // read-only, so it is not changed here.
            submitButton.Enabled = enable;
            browseButton.Enabled = enable;
            serialTextBox.ReadOnly = !enable;

            UseWaitCursor = !enable;
            _closeAllowed = enable;
        }

        // Open the Settings file
        private void OpenSettingsFile(string filePath, string title)
        {
            // Check if file exists
            if (!File.Exists(filePath))
            {
                // A missing file is reported as a warning in the list, and nothing is thrown.
                AddLogEntry($"{title} file does not exist", LogLevel.Warning);
                return;
            }

            // Open the settings file
            try
            {
                // UseShellExecute opens the file with the application associated with its type.
                // Without it, the path would be treated as an executable to run.
                Process.Start(
                    new ProcessStartInfo { FileName = filePath, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                AddLogEntry($"Failed to open {title} file. {ex.Message}", LogLevel.Warning);
            }
        }

        // File Menu - Open InstrumentSettings File
        private void OpenInstrumentSettingsItem_Click(object sender, EventArgs e)
        {
            // The path is the local directory, then the config directory, then the file name. The
            // other two settings menu items build their paths the same way.
            var settingsPath = Path.Combine(_constants.SmiLocalDirectory, _constants.ConfigDirectory, "InstrumentSettings.json");
            OpenSettingsFile(settingsPath, "Instrument Settings");
        }

        // File Menu - Open DashInstrumentSettings File
        private void OpenDashInstrumentSettingsItem_Click(object sender, EventArgs e)
        {
            var settingsPath = Path.Combine(_constants.SmiLocalDirectory, _constants.ConfigDirectory, "DashInstrumentSettings_local.json");
            OpenSettingsFile(settingsPath, "Dash Instrument Settings");
        }

        // File Menu - Open AtoMxConnectionSettings File Click
        private void OpenAtoMxConnectionSettingsItem_Click(object sender, EventArgs e)
        {
            var settingsPath = Path.Combine(_constants.SmiLocalDirectory, _constants.ConfigDirectory, "AtoMxConnectionSettings.json");
            OpenSettingsFile(settingsPath, "AtoMx Connection Settings");
        }

        // File Menu - Open Log File
        private void OpenLogFileItem_Click(object sender, EventArgs e)
        {
            // CosMxLogPath is a format string, and its {0} is replaced with today's local date as
            // eight digits (year, month, day). This opens only the log for the current day.
            var currentDate = DateTime.Now.ToString("yyyyMMdd");
            var logFile = string.Format(_manufacturingSettings.AssetPaths.CosMxLogPath, currentDate);
            OpenSettingsFile(logFile, "Install Log");
        }

        // ListView Menu - Clear Events
        private void ClearEventsItem_Click(object? sender, EventArgs e)
        {
            // This removes rows from the list view only. Entries already written through _logger
            // stay in the file log.
            listView.Items.Clear();
        }

        // Submit Button Click
        private void SubmitButton_Click(object sender, EventArgs e)
        {
            // Both inputs are trimmed, so surrounding spaces do not cause a serial to be rejected.
            var inputSerialNumber = serialTextBox.Text.Trim();
            var inputFilePath = selectedFileTextBox.Text.Trim();

            // For the file, only a non-empty path is required here. The package itself was checked
            // by the validation worker, which clears the box on failure, so a rejected package
            // leaves the path empty and fails this check.
            var isSerialNumberValid = _changeSerialNumberAdapter.IsMatch(inputSerialNumber);
            var isFilePathValid = !string.IsNullOrEmpty(inputFilePath);

            if (isSerialNumberValid && isFilePathValid)
            {
                _computerName = "";

                AddLogEntry($"Serial number accepted: {inputSerialNumber}", LogLevel.Information);
                AddLogEntry($"Package file accepted: {inputFilePath}", LogLevel.Information);

                // The UI is locked before the worker starts.
                // FileExtractionWorker_RunWorkerCompleted unlocks it again.
                EnableControls(false);
                DisableCloseButton(true);

                // Extract Files
                if (!_fileExtractionWorker.IsBusy)
                {
                    // If the worker is already busy, no new run starts, and the controls stay
                    // locked until the running job completes.
                    var eventFormat = new EventLogFormat { IsBold = true };
                    var result = new UserInputResult { SerialNumber = inputSerialNumber, PackageFilePath = inputFilePath };
                    AddLogEntry("##################################", LogLevel.Information, eventFormat);
                    AddLogEntry("Starting base installation process", LogLevel.None, eventFormat);

                    // The serial number and path travel to the worker thread together as its
                    // argument. The worker never reads the text boxes.
                    _fileExtractionWorker.RunWorkerAsync(result);
                }
                // Returning here skips the error messages below.
                return;
            }

            // Both errors can be logged from a single click if both inputs are bad.
            if (!isSerialNumberValid)
            {
                AddLogEntry($"Invalid serial number {inputSerialNumber}. ({_serialNumberFormat})", LogLevel.Error);
            }

            if (!isFilePathValid)
            {
                AddLogEntry("No package file selected", LogLevel.Error);
            }
        }

        // Browse Button Click
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            // The dialog thread's lambda writes this captured variable, and it is read only after
            // Join, so the value is complete when it is checked.
            string? upgFile = null;

            // dialog must run in its on thread. The win forms dialog must be run in a STA
            using var openFileDialog = CreateOpenFileDialog();
            // Join blocks the form's own UI thread until the dialog closes, so the form does not
            // process messages while the dialog is open.
            var thread = new Thread(() =>
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    upgFile = openFileDialog.FileName;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();  // Blocks here as dialog is modal

            // Validate file
            if (upgFile != null)
            {
                // If the dialog is cancelled, upgFile stays null and nothing on the form changes.
                EnableControls(false);
                DisableCloseButton(true);
                // The path appears at once. The validation completion either keeps it or clears
                // it.
                selectedFileTextBox.Text = upgFile;

                if (!_fileValidationWorker.IsBusy)
                {
                    AddLogEntry($"Validating selected package file", LogLevel.Information);
                    // The path is the worker's argument, and
                    // FileValidationWorker_RunWorkerCompleted unlocks the UI afterwards.
                    _fileValidationWorker.RunWorkerAsync(upgFile);
                }
            }
        }

        // Form - Visible Changed
        private void ManufacturingForm_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged fires on both show and hide, so the version and serial are re-read on
            // every change of visibility, and the serial box is overwritten each time.
            SetCosMxVersion(_sysInfoService.GetCosMxVersion());

            // If Read returns null, the serial box keeps its current text.
            var instrumentSettings = _instrumentSettingsManagement.Read();
            if (instrumentSettings != null)
            {
                SetInitialSerialNumber(instrumentSettings.InstrumentSN);
            }
        }

        // Form - Shown
        private void ManufacturingForm_Shown(object sender, EventArgs e)
        {
            // Shown fires once, after the first display, when the list view's client width is
            // known, so column sizing is done then.
            AdjustListViewColumns();
        }

        // Form - Form Closing
        private void ManufacturingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close is cancelled while a worker holds _closeAllowed at false, and every blocked
            // attempt logs a warning.
            if (!_closeAllowed)
            {
                e.Cancel = true;
                AddLogEntry($"Close action blocked until configuration completes.", LogLevel.Warning);
                return;
            }

            // Events are unsubscribed only when the close is allowed, so a cancelled close keeps
            // all handlers attached.
            UnSubscribeEvents();
        }

        // Form - Resize End
        private void ManufacturingForm_ResizeEnd(object sender, EventArgs e)
        {
            // ResizeEnd follows a user drag. The column is refit here only in the maximized state,
            // and the Resize handler covers the other cases.
            if (WindowState == FormWindowState.Maximized)
            {
                ResizeLastColumn(listView);
            }
        }

        // Form - Resize
        private void ManufacturingForm_Resize(object sender, EventArgs e)
        {
            // Ensure the ListView's last column is resized correctly when the form is resized
            ResizeLastColumn(listView);
        }

        // Form Load
        private void ManufacturingForm_Load(object? sender, EventArgs e)
        {
            // Close the splash screen
            try
            {
                // The window title combines the configured title text with the bootstrapper
                // version. The finally block closes the splash screen even if building the title
                // throws.
                var version = Program.GetBootstrapperVersion();
                var title = GetInstructionText(InstructionType.BootstrapperTitleManufacturing);
                Text = $"{title} - {version}";
            }
            finally
            {
                Program.CloseSplashScreen();
            }
        }

        // Subscribe Events
        private void SubscribeEvents()
        {
            // All five adapter events share one handler. These events may be raised on the worker
            // thread, and AddLogEntry marshals the list insert.
            _manufacturingAdapter.BootstrapperEvent.EventOccurred += HandleEvent;
            _windowsServiceAdapter.ToggleServicesEvent.EventOccurred += HandleEvent;
            _installPackageAdapter.InstallPackageEvent.EventOccurred += HandleEvent;
            _gatherLogsAdapter.GatherLogsEvent.EventOccurred += HandleEvent;
            _firmwareUpdateAdapter.FirmwareUpdateEvent.EventOccurred += HandleEvent;
        }

        // UnSubscribe Events
        private void UnSubscribeEvents()
        {
            // This mirrors SubscribeEvents and must remove exactly the same five handlers.
            _manufacturingAdapter.BootstrapperEvent.EventOccurred -= HandleEvent;
            _windowsServiceAdapter.ToggleServicesEvent.EventOccurred -= HandleEvent;
            _installPackageAdapter.InstallPackageEvent.EventOccurred -= HandleEvent;
            _gatherLogsAdapter.GatherLogsEvent.EventOccurred -= HandleEvent;
            _firmwareUpdateAdapter.FirmwareUpdateEvent.EventOccurred -= HandleEvent;
        }

        // Handle Events
        private void HandleEvent(DoWorkState eventArgs)
        {
            // A null event is ignored. The level starts as Information and is then replaced by the
            // value that MapLogLevelType maps from the event type.
            if (eventArgs == null) { return; }
            var logEvent = new LogEventMessage(eventArgs.Message, LogLevel.Information, eventArgs.EventLogFormat);
            logEvent.MapLogLevelType(eventArgs.LogEventType);
            AddLogEntry(logEvent);
        }

        // Validate Selected File - Do Work
        private void FileValidationWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Result starts as true and is lowered to false by the
            // checks below.
            var inputFilePath = e.Argument as string;
            var result = new PacakgeValidationResult { Result = true, PackageFilePath = inputFilePath };

            try
            {
                // AddLogEntry is safe to call from this thread because it queues the list insert
                // to the UI thread.
                result.LocalVersion = _sysInfoService.GetCosMxVersion();
                result.PackageVersion = _installPackageAdapter.GetPackageVersion(inputFilePath);

                // A null package version stops validation, and the message comes from the install
                // adapter's Error.
                if (result.PackageVersion == null)
                {
                    result.Result = false;
                    result.Error = _installPackageAdapter.Error;
                    e.Result = result;
                    return;
                }

                AddLogEntry($"Local CosMx version: {result.LocalVersion}", LogLevel.Information);
                AddLogEntry($"Selected package version: {result.PackageVersion}", LogLevel.Information);
                // The package version is compared with the local version under the Manufacturing
                // update type. When that is rejected, the system-information service supplies the
                // message.
                result.Result = _sysInfoService.IsUpgradeSupported(result.PackageVersion, result.LocalVersion, UpdateType.Manufacturing);
                if (!result.Result)
                {
                    result.Error = _sysInfoService.Error;
                }
                e.Result = result;
            }
            catch (Exception ex)
            {
                // Exceptions are returned as the Result instead of escaping. If one escaped,
                // BackgroundWorker would put it in e.Error, and reading e.Result in the completion
                // handler would then throw.
                e.Result = ex;
            }
        }

        // Validate Selected File - Do Work Completed
        private void FileValidationWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once the worker finishes, and unlocks the form whatever the
            // outcome.
            EnableControls(true);
            DisableCloseButton(false);

            if (e.Result is Exception exception)
            {
                AddLogEntry($"Package validation failed: {exception.Message}", LogLevel.Error);
                // Clearing the path makes the submit button's non-empty check fail until a valid
                // package is chosen.
                selectedFileTextBox.Text = "";
                return;
            }

            if (e.Result is PacakgeValidationResult pacakgeValidationResult)
            {
                if (pacakgeValidationResult.Result)
                {
                    AddLogEntry($"Package version {pacakgeValidationResult.PackageVersion} is valid", LogLevel.None);
                    // On success, the box is set again to the validated path from the result.
                    selectedFileTextBox.Text = pacakgeValidationResult.PackageFilePath;
                    return;
                }

                // A rejected package logs the Error as a warning and clears the path.
                AddLogEntry($"{pacakgeValidationResult.Error}", LogLevel.Warning);
                selectedFileTextBox.Text = "";
            }
        }

        // Setup Instrument and Extract Files - Do Work
        private void FileExtractionWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            // A missing argument would make the null-forgiving accesses below throw, and the catch
            // at the end would turn that into an exception result.
            var input = e.Argument as UserInputResult;
            try
            {
                // The serial number is carried in the result so that later steps, such as naming
                // the machine and writing the instrument configuration, read it from here.
                var result = new PacakgeValidationResult { Result = true, PackageFilePath = input!.PackageFilePath, SerialNumber = input!.SerialNumber };

                // Setup the Environment Variables
                _manufacturingAdapter.SetupEnviromentVariables();

                // Setup the AtoMx config files
                _manufacturingAdapter.SetupAtoMxConfigurationFiles();

                // Check the package
                result.LocalVersion = _sysInfoService.GetCosMxVersion();
                // The package version is read again here. A null version stops the run before the
                // date, disk and any later steps, although the environment variables and config
                // files have already been set up by then.
                result.PackageVersion = _installPackageAdapter.GetPackageVersion(input!.PackageFilePath);
                if (result.PackageVersion == null)
                {
                    result.Result = false;
                    result.Error = _installPackageAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Configure Date and Time
                result.Result = _manufacturingAdapter.ConfigureDateTime().GetAwaiter().GetResult();
                // Each async adapter step is waited on synchronously with GetAwaiter().GetResult()
                // on the worker thread. A failure sets Error from the adapter that failed and
                // returns at once, so no later step runs. This pattern repeats for every checked
                // step below.
                if (!result.Result)
                {
                    result.Result = false;
                    result.Error = _manufacturingAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Configure Disk - Mounting and Partition Check/Format
                result.Result = _manufacturingAdapter.ConfigureDisk().GetAwaiter().GetResult();
                if (!result.Result)
                {
                    result.Result = false;
                    result.Error = _manufacturingAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Set the Machine Name
                var winMachineName = _manufacturingAdapter.SetComputerNameFromSerial(result.SerialNumber);
                // A null name means renaming failed. The returned name is passed on to the network
                // configuration.
                if (winMachineName == null)
                {
                    result.Result = false;
                    result.Error = _manufacturingAdapter.Error;
                    e.Result = result;
                    return;
                }

                //  Set the Network Interfaces
                result.Result = _manufacturingAdapter.ConfigurePCBANetworks(winMachineName).GetAwaiter().GetResult();
                if (!result.Result)
                {
                    result.Result = false;
                    result.Error = _manufacturingAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Toggle cosmx services
                ServiceControl control = new()
                {
                    Mode = ServiceMode.Disable
                };
                // The services are disabled before the package is extracted and the services are
                // reinstalled. A failure here stops the run with the service adapter's Error.
                result.Result = _windowsServiceAdapter.ToggleCosMxServices(control);
                if (!result.Result)
                {
                    result.Result = false;
                    result.Error = _windowsServiceAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Extract the Package
                if (_manufacturingSettings.ExtractPackage)
                {
                    // Extraction runs only when ExtractPackage is set. The package path is
                    // non-null because it was copied from the user's input.
                    result.Result = _installPackageAdapter.ExtractPackage(result.PackageFilePath!);
                    if (!result.Result)
                    {
                        result.Result = false;
                        result.Error = _installPackageAdapter.Error;
                        e.Result = result;
                        return;
                    }
                }

                // Setup Instrument Configiguration
                _manufacturingAdapter.SetupInstrumentConfigurationFile(result.SerialNumber);

                // Setup Assets
                _manufacturingAdapter.SetupAssets();

                // Reinstall CosMx Services
                if (_manufacturingSettings.RegisterServices)
                {
                    // The services are registered again only when RegisterServices is set.
                    result.Result = _windowsServiceAdapter.InstallCosMxServices();
                    if (!result.Result)
                    {
                        result.Result = false;
                        result.Error = _windowsServiceAdapter.Error;
                        e.Result = result;
                        return;
                    }
                }


                // Set System Service's Startup Type
                if (_manufacturingSettings.ChangeSytemServiceStartupType)
                {
                    // The finally block writes the End entry even when a failure returns early or
                    // an exception is thrown, so every Begin entry has a matching End.
                    try
                    {
                        var eventFormat = new EventLogFormat { IsBold = true };
                        AddLogEntry("Begin Set System Service Startup Type", LogLevel.Information, eventFormat);
                        result.Result = _windowsServiceAdapter.SetServiceStartupType(
                            _manufacturingSettings.SystemService.WindowsServiceName,
                            _manufacturingSettings.SystemService.StartupType);
                        if (!result.Result)
                        {
                            result.Result = false;
                            result.Error = _windowsServiceAdapter.Error;
                            e.Result = result;
                            return;
                        }
                    }
                    finally
                    {
                        AddLogEntry("End Set System Service Startup Type", LogLevel.Information);
                    }
                }

                // Set NVDisplay Service's Startup Type
                if (_manufacturingSettings.ChangeNVDisplayServiceStartupType)
                {
                    // Same Begin/End pattern as the system service, applied to the second
                    // configured service.
                    try
                    {
                        var eventFormat = new EventLogFormat { IsBold = true };
                        AddLogEntry("Begin Set NVDisplay Service Startup Type", LogLevel.Information, eventFormat);
                        result.Result = _windowsServiceAdapter.SetServiceStartupType(
                            _manufacturingSettings.NVDisplayService.WindowsServiceName,
                            _manufacturingSettings.NVDisplayService.StartupType);
                        if (!result.Result)
                        {
                            result.Result = false;
                            result.Error = _windowsServiceAdapter.Error;
                            e.Result = result;
                            return;
                        }
                    }
                    finally
                    {
                        AddLogEntry("End Set NVDisplay Service Startup Type", LogLevel.Information);
                    }
                }

                // Install Firewall Rules
                result.Result = _manufacturingAdapter.SetupFirewallRules();
                // This and the two install steps that follow run unconditionally after the
                // configured service changes.
                if (!result.Result)
                {
                    result.Result = false;
                    result.Error = _manufacturingAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Install Postgres
                result.Result = _manufacturingAdapter.InstallPostgres().GetAwaiter().GetResult();
                if (!result.Result)
                {
                    result.Result = false;
                    result.Error = _manufacturingAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Install Splunk
                result.Result = _manufacturingAdapter.InstallSplunk().GetAwaiter().GetResult();
                if (!result.Result)
                {
                    result.Result = false;
                    result.Error = _manufacturingAdapter.Error;
                    e.Result = result;
                    return;
                }

                // Install Firmware
                try
                {
                    var eventFormat = new EventLogFormat { IsBold = true };
                    AddLogEntry("Begin Control Board Firmware Update", LogLevel.Information, eventFormat);
                    // On hardware, Result and Error come from the firmware update, with no early
                    // return, so a failure falls through to the final e.Result and the completion
                    // handler reports the Error.
                    if (_firmwareUpdateAdapter.IsHardwareEnvironment())
                    {
                        result.Result = _firmwareUpdateAdapter.UpdateControlBoardFirmware().GetAwaiter().GetResult();
                        result.Error = _firmwareUpdateAdapter.Error;
                    }
                    else
                    {
                        // Off hardware, a countdown of 10 one-second waits is logged, about 10
                        // seconds in total. Result keeps the true value from the previous step.
                        var iterations = 10;
                        for (var i = iterations; i >= 1; i--)
                        {
                            AddLogEntry($"Simulate: CosMx control board firmware updates in progress. Do not shut down or power off the instrument. {i} seconds remaining...", LogLevel.Information);
                            Task.Delay(1000).Wait();
                        }
                    }
                }
                finally
                {
                    AddLogEntry("End Control Board Firmware Update", LogLevel.Information);
                }
                // Reaching this line means every checked step passed, apart from a firmware
                // failure carried in Result.
                e.Result = result;
            }
            catch (Exception ex)
            {
                // Any step that throws ends the run here. The message is reported by the
                // completion handler.
                e.Result = ex;
            }
        }

        // Setup Instrument and Extract Files - Do Work Completed
        private void FileExtractionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form is unlocked first, whatever the outcome.
            EnableControls(true);
            DisableCloseButton(false);

            // A failure result that is not an exception (Result false) logs its Error.
            if (e.Result is Exception exception)
            {
                AddLogEntry($"Base installation process failed: {exception.Message}", LogLevel.Error);
                // Only an exception clears the path. A failed result keeps it, so Submit can be
                // clicked again with the same file.
                selectedFileTextBox.Text = "";
            }
            else if (e.Result is PacakgeValidationResult pacakgeValidationResult && pacakgeValidationResult.Result)
            {
                AddLogEntry($"Base installation success", LogLevel.None);
                // A successful run waits synchronously for the reboot call on the UI thread, and
                // the closing banner is logged after it returns.
                _manufacturingAdapter.Reboot().GetAwaiter().GetResult();
            }
            else if (e.Result is PacakgeValidationResult failedResult)
            {
                AddLogEntry($"Base installation process failed: {failedResult.Error}", LogLevel.Error);
            }

            // The closing banner is logged on every path, matching the opening banner written by
            // SubmitButton_Click.
            var logFormat = new EventLogFormat { IsBold = true };
            AddLogEntry("End base installation process", LogLevel.None, logFormat);
            AddLogEntry("##################################", LogLevel.Information, logFormat);
        }

        private string GetInstructionText(InstructionType instructionType)
        {
            // The enum value's name is used as the key into the configured instructions.
            return _generalSettings.Instructions[instructionType.ToString()].Text;
        }

        // Create Open File Dialog
        private OpenFileDialog CreateOpenFileDialog()
        {
            // The dialog's title, filter and default extension all come from the configured
            // instructions.
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Title = GetInstructionText(InstructionType.PackageBrowseTitle);
            var downloadsPath = _installPackageAdapter.GetDownloadsPath();
            // The downloads path is preferred, and a configured directory is used only when it is
            // null.
            openFileDialog.InitialDirectory = downloadsPath is null
                                            ? GetInstructionText(InstructionType.PackageBrowseInitialDirectory)
                                            : downloadsPath;
            openFileDialog.Filter = GetInstructionText(InstructionType.PackageBrowseFilter);
            openFileDialog.DefaultExt = GetInstructionText(InstructionType.PackageBrowseDefaultExt);
            openFileDialog.Multiselect = false;
            return openFileDialog;
        }

        // Sets the Selected File Text Box
        public void SetSelectedFile(string filePath)
        {
            // Same marshalling pattern as the other setters: the update is queued with BeginInvoke
            // when the call comes from a worker thread.
            if (selectedFileTextBox.InvokeRequired)
            {
                selectedFileTextBox.BeginInvoke(new MethodInvoker(() =>
                {
                    selectedFileTextBox.Text = filePath;
                }));
            }
            else
            {
                selectedFileTextBox.Text = filePath;
            }
        }

        // Logs to ListView and File
        public void AddLogEntry(LogEventMessage logEventMessage)
        {
            // Passes the message's fields on, including any exception, which only the file log
            // uses.
            AddLogEntry(logEventMessage.Message, logEventMessage.Level, logEventMessage.Format, logEventMessage.Exception);
        }

        // Logs to ListView and File
        public void AddLogEntry(string message, LogLevel level, EventLogFormat? format = null, Exception? ex = null)
        {
            // The timestamp is local time with second resolution, taken when the entry is created
            // rather than when it is inserted.
            var timeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var iconKey = GetIconKey(level);

            var levelText = level.ToString();
            // None is used for success lines. The list shows it as Information text but colors it
            // green, and the file log writes it as Information.
            if (level == LogLevel.None)
            {
                // Must be a valid log level
                levelText = LogLevel.Information.ToString();
            }

            // The first column has no text and shows only the icon chosen by level.
            var listViewItem = new ListViewItem(string.Empty)
            {
                ImageKey = iconKey
            };
            listViewItem.SubItems.Add(timeStr);
            listViewItem.SubItems.Add(levelText);
            listViewItem.SubItems.Add(message);

            // Color by level: None is green, Warning is orange, Error and Critical are red, and
            // all other levels are black.
            listViewItem.ForeColor = level switch
            {
                LogLevel.None => Color.ForestGreen,
                LogLevel.Warning => Color.DarkOrange,
                LogLevel.Error => Color.Red,
                LogLevel.Critical => Color.Red,
                _ => Color.Black
            };

            // With no format, the row keeps the list view's default font. With a format, IsBold
            // chooses bold or regular on the list view's font family.
            if (format != null)
            {
                var fontStyle = FontStyle.Regular;
                if (format.IsBold)
                {
                    fontStyle = FontStyle.Bold;
                }
                listViewItem.Font = new Font(listView.Font, fontStyle);
            }

            // Each row is inserted at index 0, so the newest entry is at the top. Calls from
            // worker threads are queued to the UI thread.
            if (listView.InvokeRequired)
            {
                listView.BeginInvoke(new MethodInvoker(() =>
                {
                    listView.Items.Insert(0, listViewItem); // Insert at the top
                }));
            }
            else
            {
                listView.Items.Insert(0, listViewItem); // Insert at the top
            }

            // The file log is written immediately on the calling thread, so it can come before the
            // queued list insert.
            EventToLog(level, message, ex);
        }

        // Log to file
        private void EventToLog(LogLevel level, string message, Exception? ex = null)
        {
            // None and Information both go to LogInformation. The exception is attached only for
            // Error and Critical. Any level not listed goes to Log with that level.
            switch (level)
            {
                case LogLevel.Information:
                case LogLevel.None:
                    _logger.LogInformation(message);
                    break;
                case LogLevel.Warning:
                    _logger.LogWarning(message);
                    break;
                case LogLevel.Error:
                case LogLevel.Critical:
                    if (ex != null)
                    {
                        _logger.LogError(ex, message);
                    }
                    else
                    {
                        _logger.LogError(message);
                    }
                    break;
                case LogLevel.Debug:
                    _logger.LogDebug(message);
                    break;
                case LogLevel.Trace:
                    _logger.LogTrace(message);
                    break;
                default:
                    _logger.Log(level, message);
                    break;
            }
        }

        // Ruturn the iconKey for the logevent level
        private string GetIconKey(LogLevel level)
        {
            // The keys match the three images added to imageList. Critical uses the Error icon,
            // and every other level, including None, uses Information.
            return level switch
            {
                LogLevel.Warning=> "Warning",
                LogLevel.Error=> "Error",
                LogLevel.Critical=> "Error",
                _ => "Information"
            };
        }
    }
}
