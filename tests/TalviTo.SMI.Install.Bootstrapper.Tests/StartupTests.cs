/*
 * Starts the bootstrapper's real Program methods against a per-test TestInstrument and checks what
 * its windows show and what it writes. Start<T> calls a Program method by reflection on a new STA
 * thread. It then polls Application.OpenForms until a visible form of the wanted type appears.
 * Read, AssertShows and Close reach that form only through Invoke, because its controls belong to
 * the program's thread. Each test writes its settings files before starting, and after closing the
 * window it waits for the program's task to end before reading the log; one test instead runs the
 * built executable under mono as a separate process.
 */
using System.Diagnostics;
using TalviTo.SMI.Common.LocalAccessManagement;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Install.Bootstrapper.Models;
using TalviTo.SMI.Install.Bootstrapper.ServiceAdapters;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter;
using TalviTo.SMI.Tools.Install.Bootstrapper;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The program's start with its instrument settings.
    /// </summary>
    public class StartupTests
    {
        /// <summary>
        /// JSON merged over the setupsettings template by TestInstrument; it sets the general
        /// background worker timeout to zero, and most tests start from it.
        /// </summary>
        private const string Quick = @"{ ""GeneralSettings"": { ""BackgroundWorkerTimeoutSeconds"": 0 } }";

        /// <summary>
        /// Writes InstrumentSettings.json into the instrument's Config folder; the dialog tests
        /// leave it unwritten and the program then opens InstrumentSettingsForm before its main
        /// window.
        /// </summary>
        private static void WriteInstrumentSettings(TestInstrument instrument, string json)
        {
            File.WriteAllText(Path.Combine(instrument.Config, "InstrumentSettings.json"), json);
        }

        private static string InstrumentSettingsFile(TestInstrument instrument)
        {
            return File.ReadAllText(Path.Combine(instrument.Config, "InstrumentSettings.json"));
        }

        /// <summary>
        /// Runs one of Program's start methods on its own STA thread, as Main does, and waits for
        /// a form of type T to open.
        /// </summary>
        private static (Task run, T form) Start<T>(TestInstrument instrument, string method, params object[] args) where T : Form
        {
            // The program's Task is created on the new thread, so it is handed back through this
            // source; Unwrap below yields a task that ends with the program's task, or faults if
            // the reflective call itself threw.
            var started = new TaskCompletionSource<Task>();
            var thread = new Thread(() =>
            {
                // Runs before the program starts on this thread so background worker callbacks
                // come back to this thread.
                Ui.TakeWorkerCallbacks();
                try { started.SetResult(instrument.RunProgram(method, args)); }
                catch (Exception e) { started.SetException(e); }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the test process alive if the program never ends.
            thread.IsBackground = true;
            thread.Start();
            Task run = started.Task.Unwrap();
            T? form = null;
            var watch = Stopwatch.StartNew();
            // Polls every 100 ms for the first visible form of type T; the assert fails after 60
            // seconds, or at once if the program's task faulted, and its message carries that
            // fault.
            while ((form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) == null)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60) && !run.IsFaulted, $"{typeof(T).Name} did not open. {run.Exception}");
                Thread.Sleep(100);
            }
            return (run, form);
        }

        private static string Read(Form form, string field)
        {
            // Gets the named public or non-public field by reflection and reads its Text on the
            // form's own thread; Invoke blocks until that thread has run the delegate.
            return (string)form.Invoke(new Func<string>(() => Ui.Field<Control>(form, field).Text));
        }

        /// <summary>
        /// The window fills its labels once it is visible: waits for the expected text.
        /// </summary>
        private static void AssertShows(string expected, Form form, string field)
        {
            var watch = Stopwatch.StartNew();
            // Polls for up to 20 seconds; the final Assert.Equal then reports the text actually
            // shown, so a timeout fails with a readable difference.
            while (Read(form, field) != expected && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(100);
            }
            Assert.Equal(expected, Read(form, field));
        }

        private static void Close(Task run, Form form)
        {
            // Closing the form ends the program's message loop, which lets its task complete; the
            // wait bounds that at 30 seconds.
            form.Invoke(new Action(form.Close));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the program did not end after its window closed");
        }

        [Fact]
        public void MainWindowShowsTheInstalledInstrument()
        {
            using var instrument = new TestInstrument(Quick);
            // A configured instrument with serial, hardware machine type and production
            // environment, so the program goes straight to its main window.
            WriteInstrumentSettings(instrument, @"{ ""InstrumentSN"": ""2401A1234"", ""MachineType"": ""Hardware"", ""AtomxEnvironment"": ""Production"" }");
            File.WriteAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json"), @"{ ""Version"": ""1.2.0.0"" }");
            // A running Identity service in state Idle, registered with sc.exe and polled until
            // its health endpoint answers.
            instrument.AddService("Identity", 5101, state: "Idle");
            var (run, form) = Start<MainForm>(instrument, "RunBootstrapperApplication", instrument.BuildHost());

            // The window runs on the STA thread that started the program, which Main is.
            Assert.Equal(ApartmentState.STA, form.Invoke(new Func<ApartmentState>(() => Thread.CurrentThread.GetApartmentState())));
            // Start<T> makes its own STA thread, so this also checks that the real entry point is
            // marked STAThread.
            Assert.NotEmpty(typeof(MainForm).Assembly.EntryPoint!.GetCustomAttributes(typeof(STAThreadAttribute), false));
            AssertShows("1.2.0.0", form, "labelVersionValue");
            AssertShows("Production", form, "labelEnvironmentValue");
            AssertShows(System.Environment.MachineName, form, "labelComputerNameValue");
            AssertShows("2401A1234", form, "labelSerialNumberValue");
            AssertShows("AtoMx", form, "labelConfigurationTypeValue");
            Close(run, form);
            // Closes and flushes the static Serilog logger so all entries reach the log files
            // before they are read; the logger is process-wide.
            Serilog.Log.CloseAndFlush();
            string log = instrument.ReadLog();
            // The log must carry the serial under the key SN and a VN key; for VN only the key is
            // checked.
            Assert.Contains(@"""SN"": ""2401A1234""", log);
            Assert.Contains(@"""VN"": """, log);
        }

        [Fact]
        public void MainWindowShowsACleanInstallInLocalMode()
        {
            using var instrument = new TestInstrument(Quick);
            // Simulator machine type, with local mode switched on in LocalAccessSettings.json.
            WriteInstrumentSettings(instrument, @"{ ""InstrumentSN"": ""2401A1234"", ""MachineType"": ""Simulator"", ""AtomxEnvironment"": ""Production"" }");
            File.WriteAllText(Path.Combine(instrument.Config, "LocalAccessSettings.json"), @"{ ""EnableLocalMode"": true }");
            var (run, form) = Start<MainForm>(instrument, "RunBootstrapperApplication", instrument.BuildHost());

            AssertShows("0.0.0.0", form, "labelVersionValue");
            AssertShows("Local", form, "labelConfigurationTypeValue");
            Close(run, form);
        }

        [Fact]
        public void CommandLineValuesAreWrittenWithoutTheDialog()
        {
            // setupsettings.json carries serial 2301B9999; the assertions require the command-line
            // serial 2401A1234 to be the one written.
            using var instrument = new TestInstrument(@"{ ""InstrumentSN"": ""2301B9999"" }");
            string exe = Path.Combine(AppContext.BaseDirectory, "CosMxSetupBootstrapper.exe");
            // Runs the built executable under mono as its own process; with UseShellExecute false
            // it inherits this process's environment, including smi_home, smi_local and PATH set
            // by TestInstrument, so it works in the same temporary instrument.
            var start = new ProcessStartInfo("mono", $"\"{exe}\" --InstrumentSN 2401A1234 --MachineType Simulator --AtoMxEnvironment Production")
            {
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            using var process = Process.Start(start)!;
            try
            {
                string file = Path.Combine(instrument.Config, "InstrumentSettings.json");
                var watch = Stopwatch.StartNew();
                // Waits up to 60 seconds, polling every 200 ms, for the file to exist and contain
                // the environment value; a file already written but still lacking Production keeps
                // the loop going.
                while (!(File.Exists(file) && File.ReadAllText(file).Contains("Production")) && watch.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Thread.Sleep(200);
                }
                string settings = InstrumentSettingsFile(instrument);
                Assert.Contains(@"""InstrumentSN"": ""2401A1234""", settings);
                Assert.Contains(@"""MachineType"": ""Simulator""", settings);
                Assert.Contains(@"""AtomxEnvironment"": ""Production""", settings);
                // Two seconds after the values appear the process must still be running, so it
                // went on to its main window rather than exiting.
                Thread.Sleep(2000);
                Assert.False(process.HasExited, "the program ended instead of opening its main window");
                Assert.DoesNotContain("Instrument settings are not set", instrument.ReadLog());
            }
            finally
            {
                // The program does not end by itself, so it is killed whether the asserts pass or
                // fail.
                process.Kill();
            }
        }

        [Fact]
        public void InstrumentSettingsDialogKeepsBadValuesAndWritesGoodOnes()
        {
            // No InstrumentSettings.json is written, so the program opens the settings dialog
            // first.
            using var instrument = new TestInstrument(Quick);
            var (run, dialog) = Start<InstrumentSettingsForm>(instrument, "RunBootstrapperApplication", instrument.BuildHost());

            // Combo boxes are set through SelectedItem and every other control through Text,
            // always on the dialog's thread.
            void Set(string field, object? value) => dialog.Invoke(new Action(() =>
            {
                var control = Ui.Field<Control>(dialog, field);
                if (control is ComboBox combo) combo.SelectedItem = value; else control.Text = (string)value!;
            }));
            string PressOkExpectingMessage()
            {
                // BeginInvoke: the click shows a modal message box and returns only when it closes.
                dialog.BeginInvoke(new Action(() => Ui.Field<Button>(dialog, "buttonOK").PerformClick()));
                Form? message = null;
                var watch = Stopwatch.StartNew();
                // Finds the message box among open forms by its type name, MessageBoxForm, then
                // reads its text from the msgbox_text field.
                while ((message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) == null)
                {
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "no message was shown");
                    Thread.Sleep(100);
                }
                string text = (string)message.Invoke(new Func<string>(() => Ui.Field<string>(message, "msgbox_text")));
                // Closing the message box lets the click handler return; the dialog must stay
                // visible, since a bad value keeps it open.
                message.Invoke(new Action(message.Close));
                Assert.True((bool)dialog.Invoke(new Func<bool>(() => dialog.Visible)), "the dialog closed on a bad value");
                return text;
            }

            // Each press follows one more fix and expects the next message in turn: empty serial,
            // a serial rejected with the YYMMHNNNN format text, no machine type, then no
            // environment.
            Assert.Equal("Instrument Serial Number cannot be empty.", PressOkExpectingMessage());
            Set("textBoxInstrumentSN", "2413A1234");
            Assert.Contains("YYMMHNNNN", PressOkExpectingMessage());
            Set("textBoxInstrumentSN", "2401A1234");
            Assert.Equal("Please select a Machine Type.", PressOkExpectingMessage());
            Set("comboBoxMachineType", "Simulator");
            Assert.Equal("Please select an AtoMx Environment.", PressOkExpectingMessage());
            Set("comboBoxAtoMxEnvironment", "Production");
            // All values are valid now, so Invoke is used: the click shows no message and returns.
            dialog.Invoke(new Action(() => Ui.Field<Button>(dialog, "buttonOK").PerformClick()));

            MainForm? main = null;
            var opened = Stopwatch.StartNew();
            // Once the dialog accepts, the main window opens and the settings file must hold the
            // three values entered.
            while ((main = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible)) == null)
            {
                Assert.True(opened.Elapsed < TimeSpan.FromSeconds(60), "the main window did not open");
                Thread.Sleep(100);
            }
            string settings = InstrumentSettingsFile(instrument);
            Assert.Contains(@"""InstrumentSN"": ""2401A1234""", settings);
            Assert.Contains(@"""MachineType"": ""Simulator""", settings);
            Assert.Contains(@"""AtomxEnvironment"": ""Production""", settings);
            Close(run, main);
        }

        [Fact]
        public void CancellingTheDialogEndsWithoutTheMainWindow()
        {
            using var instrument = new TestInstrument(Quick);
            var (run, dialog) = Start<InstrumentSettingsForm>(instrument, "RunBootstrapperApplication", instrument.BuildHost());
            // Cancels with nothing entered: the program's task must end within 30 seconds, no main
            // window may open, no settings file may be written, and the log must say the settings
            // are not set.
            dialog.Invoke(new Action(() => Ui.Field<Button>(dialog, "buttonCancel").PerformClick()));

            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.Empty(Application.OpenForms.OfType<MainForm>());
            Assert.False(File.Exists(Path.Combine(instrument.Config, "InstrumentSettings.json")));
            Serilog.Log.CloseAndFlush();
            Assert.Contains("Instrument settings are not set", instrument.ReadLog());
        }

        [Fact]
        public void ManufacturingWindowOpensWithVersionAndSerial()
        {
            using var instrument = new TestInstrument(Quick);
            WriteInstrumentSettings(instrument, @"{ ""InstrumentSN"": ""2401A1234"" }");
            File.WriteAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json"), @"{ ""Version"": ""1.2.0.0"" }");
            // RunApplication with the Manufacturing method type opens ManufacturingForm rather
            // than the installer's main window.
            var (run, form) = Start<ManufacturingForm>(instrument, "RunApplication", instrument.BuildHost(), BootstrapperMethodTypes.Manufacturing);

            AssertShows("1.2.0.0", form, "cosMxLabelValue");
            AssertShows("2401A1234", form, "serialTextBox");

            // The close button greys while work runs, through the user32 stand-in.
            string closeButton = Path.Combine(instrument.State, "user32", "close_button");
            // DisableCloseButton is private, so it is called by reflection on the form's thread;
            // true greys the button and false enables it again, each change read back from the
            // close_button file under State/user32.
            form.Invoke(new Action(() => form.GetType().GetMethod("DisableCloseButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(form, new object[] { true })));
            Assert.Equal("greyed", File.ReadAllText(closeButton).Trim());
            form.Invoke(new Action(() => form.GetType().GetMethod("DisableCloseButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(form, new object[] { false })));
            Assert.Equal("enabled", File.ReadAllText(closeButton).Trim());
            Close(run, form);
        }
    }
}
