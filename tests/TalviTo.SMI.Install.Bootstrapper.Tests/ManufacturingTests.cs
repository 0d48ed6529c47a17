/*
 * Runs the manufacturing window end to end, with FactoryPc preparing a fresh instrument PC and
 * driving the window. Create makes the test instrument, registers the services and registry values
 * the setup is expected to change, and points the desktop folder under the instrument root.
 * Package builds a real package zip, and Open builds the host and hands the form to a Ui wrapper.
 * The remaining helpers set controls and start workers on the form's thread and wait for the
 * results. They read the event list, the state files the tools write and the settings JSON. Each
 * test then checks the events, the files, the service start types and the registry after a run or
 * a refusal.
 */
using System.ComponentModel;
using System.IO.Compression;
using System.Reflection;
using System.Text.Json;
using Microsoft.Win32;
using TalviTo.SMI.Tools.Install.Bootstrapper;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// A new instrument PC for the factory setup tests: what Windows brings before
    /// the setup runs (the graphics driver's NVDisplay service, the w32time service and its
    /// registry keys), a desktop of its own, and the manufacturing window as the host builds it.
    /// </summary>
    internal static class FactoryPc
    {
        /// <summary>
        /// Its last four characters, 1234, give the computer name CosMx-1234 checked in the tests.
        /// </summary>
        public const string SN = "2401A1234";
        /// <summary>
        /// Create sets Enabled to 0 here; after a full setup the factory test expects 1.
        /// </summary>
        public const string NtpClientKey = @"SYSTEM\CurrentControlSet\Services\W32Time\TimeProviders\NtpClient";
        /// <summary>
        /// Create sets Start to 3 here; after a full setup the factory test expects 2.
        /// </summary>
        public const string W32TimeKey = @"SYSTEM\CurrentControlSet\Services\W32Time";

        /// <summary>
        /// Makes an instrument with optional setup settings JSON and the PC state the setup expects
        /// to find before it starts.
        /// </summary>
        public static TestInstrument Create(string? settings = null)
        {
            // xunit runs a shadow copy of the app's assembly: Mono looks for the user32/kernel32
            // stand-ins beside it.
            foreach (string library in new[] { "libuser32.so", "libkernel32.so" })
            {
                string copy = Path.Combine(Path.GetDirectoryName(typeof(ManufacturingForm).Assembly.Location)!, library);
                // Copied only once; later tests find the libraries already in place.
                if (!File.Exists(copy))
                {
                    File.Copy(Path.Combine(AppContext.BaseDirectory, library), copy);
                }
            }
            var instrument = new TestInstrument(settings);
            // Registered through the sc.exe tool with a binary that only sleeps, so the services
            // exist and keep running. NVDisplay starts as auto here, and the factory test expects
            // it disabled afterwards.
            TestInstrument.Tool("sc.exe", "create NVDisplay.ContainerLocalSystem binPath= \"sleep 2147483647\" start= auto");
            TestInstrument.Tool("sc.exe", "create w32time binPath= \"sleep 2147483647\" start= demand");
            // Mono's registry stands in for Windows' HKLM (/etc/mono/registry, or MONO_REGISTRY_PATH).
            using (var key = Registry.LocalMachine.CreateSubKey(NtpClientKey)) key.SetValue("Enabled", 0, RegistryValueKind.DWord);
            using (var key = Registry.LocalMachine.CreateSubKey(W32TimeKey)) key.SetValue("Start", 3, RegistryValueKind.DWord);
            // This is a process-wide variable, so the last instrument created decides where the
            // desktop shortcut goes. The factory test reads the .lnk file from Root/Desktop.
            System.Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(instrument.Root, "Desktop"));
            return instrument;
        }

        /// <summary>
        /// Builds a package zip for the version with the repository's make-package.sh, for example
        /// CosMx-1.3.0.0.zip in the root. Exec makes the test fail if the script exits non-zero.
        /// </summary>
        public static string Package(TestInstrument instrument, string version = "1.3.0.0")
        {
            string file = Path.Combine(instrument.Root, $"CosMx-{version}.zip");
            Exec("bash", $"\"{TestInstrument.RepoRoot}/stubs/make-package.sh\" {version} \"{file}\"");
            return file;
        }

        /// <summary>
        /// The host is built on the test thread, but the form itself is made inside the factory
        /// given to Ui.
        /// </summary>
        public static Ui Open(TestInstrument instrument)
        {
            instrument.BuildHost();
            return new Ui(() =>
            {
                // Mono's WindowsFormsSynchronizationContext posts every worker completion to one
                // control made by the process's first UI thread: made again on this form's thread.
                var control = new Control();
                control.CreateControl();
                // If the private field is missing, the ! lets SetValue's target lookup throw
                // rather than fail quietly.
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, control);
                return instrument.Get<ManufacturingForm>();
            });
        }

        /// <summary>
        /// The event list, oldest first, as "Level|Message"; call on the UI thread.
        /// </summary>
        public static List<string> Lines(Ui ui) => ui.Control<ListView>("listView").Items.Cast<ListViewItem>()
            .Reverse().Select(i => i.SubItems[2].Text + "|" + i.SubItems[3].Text).ToList();

        /// <summary>
        /// Reads the list through ui.Do, so it can be called from the test thread; Lines itself
        /// must run on the UI thread.
        /// </summary>
        public static List<string> Events(Ui ui) => ui.Do(() => Lines(ui));

        /// <summary>
        /// Calls Lines without ui.Do, so it needs the UI thread too; the tests pass it only to
        /// ui.WaitFor.
        /// </summary>
        public static bool Has(Ui ui, string text) => Lines(ui).Any(l => l.Contains(text));

        /// <summary>
        /// What BrowseButton_Click does with the chosen file (the dialog itself cannot be driven).
        /// </summary>
        public static void Validate(Ui ui, string file)
        {
            // The worker is found by its field name on the form.
            var worker = ui.Control<BackgroundWorker>("_fileValidationWorker");
            ui.Do(() =>
            {
                ui.Control<TextBox>("selectedFileTextBox").Text = file;
                // The text box is filled before the worker starts, because a refused package is
                // expected to clear it.
                worker.RunWorkerAsync(file);
            });
            // Returns only after the worker has finished, so the check's events are in the list.
            ui.WaitFor(() => !worker.IsBusy, "the package check");
        }

        public static void Submit(Ui ui, string serial)
        {
            ui.Do(() =>
            {
                ui.Control<TextBox>("serialTextBox").Text = serial;
                // PerformClick returns without waiting for the run; use WaitForEnd for that.
                ui.Control<Button>("submitButton").PerformClick();
            });
        }

        /// <summary>
        /// Waits up to 120 seconds for the final "End base installation process" line, which is
        /// logged on success and on failure.
        /// </summary>
        public static void WaitForEnd(Ui ui) => ui.WaitFor(() => Has(ui, "End base installation process"), "the setup to end", 120);

        /// <summary>
        /// The run is over for the user only when submit and browse are both enabled again and the
        /// serial box is editable.
        /// </summary>
        public static bool ControlsBack(Ui ui) => ui.Do(() => ui.Control<Button>("submitButton").Enabled
            && ui.Control<Button>("browseButton").Enabled && !ui.Control<TextBox>("serialTextBox").ReadOnly);

        public static string State(TestInstrument instrument, string file)
        {
            string path = Path.Combine(instrument.State, file);
            // A missing state file reads as "", so tests assert "" to mean the tool was never
            // asked.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static JsonElement Json(string file) => JsonDocument.Parse(File.ReadAllText(file)).RootElement;

        public static void WaitUntil(Func<bool> condition, string what, int seconds = 30)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Polls every 100 ms. It fails with "timed out waiting for" plus the description once
            // the deadline (30 s by default) has passed while the condition is still false.
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), $"timed out waiting for {what}");
                Thread.Sleep(100);
            }
        }

        public static string Exec(string file, string args)
        {
            var start = new System.Diagnostics.ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using var process = System.Diagnostics.Process.Start(start)!;
            // Standard output and standard error are joined so a failed command shows both in the
            // assertion.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, $"{file} {args}: {output}");
            return output;
        }
    }

    /// <summary>
    /// The manufacturing window (--Method Manufacturing) from the package check to the
    /// reboot, driven through its own controls and workers.
    /// </summary>
    public class ManufacturingTests
    {
        /// <summary>
        /// Every step that must log a Begin line and a later End line during a successful run.
        /// </summary>
        private static readonly string[] Steps =
        {
            "Configure Environment Variables", "Setup AtoMx Configuration Files", "Configure Date and Time",
            "Configure Disk", "Set Computer Name", "Configure PCBA Networks and COM ports", "extracting package",
            "Setup Instrument Settings File", "Setup Dash Configuration Files", "Copy Assets",
            "Set System Service Startup Type", "Set NVDisplay Service Startup Type", "Setup Firewall Rules",
            "Progress Install", "Splunk Install", "Control Board Firmware Update", "Reboot",
        };

        [Fact]
        public void FactorySetupPreparesTheInstrumentAndAsksForTheReboot()
        {
            using var instrument = FactoryPc.Create();
            string package = FactoryPc.Package(instrument);
            using var ui = FactoryPc.Open(instrument);

            FactoryPc.Validate(ui, package);
            Assert.Contains(FactoryPc.Events(ui), l => l.Contains("Package version 1.3.0.0 is valid"));
            // A package that passes the check stays in the path box.
            Assert.Equal(package, ui.Text("selectedFileTextBox"));

            FactoryPc.Submit(ui, FactoryPc.SN);
            FactoryPc.WaitForEnd(ui);
            var events = FactoryPc.Events(ui);
            string all = string.Join("\n", events);

            // FindIndex takes the first match, so each step's first Begin must come before its
            // first End. The order between steps is not checked.
            foreach (string step in Steps)
            {
                int begin = events.FindIndex(l => l.Contains("|Begin " + step));
                int end = events.FindIndex(l => l.Contains("|End " + step));
                Assert.True(begin >= 0 && end > begin, $"Begin/End {step} in:\n{all}");
            }
            // The overall run opens with "Starting" but closes with "End base installation
            // process", so there is exactly one more End line than Begin lines.
            Assert.Equal(events.Count(l => l.Contains("|Begin ")), events.Count(l => l.Contains("|End ")) - 1);
            Assert.DoesNotContain(events, l => l.StartsWith("Error|"));
            Assert.Contains(events, l => l.Contains("Base installation success"));
            // The controls are enabled again once the run is over.
            Assert.True(FactoryPc.ControlsBack(ui));

            // Settings: the serial in both files, Dash marked as not a production machine.
            string config = instrument.Config;
            Assert.Equal(FactoryPc.SN, FactoryPc.Json(Path.Combine(config, "InstrumentSettings.json")).GetProperty("InstrumentSN").GetString());
            var dash = FactoryPc.Json(Path.Combine(config, "DashInstrumentSettings_local.json"));
            Assert.Equal(FactoryPc.SN, dash.GetProperty("InstrumentSN").GetString());
            Assert.False(dash.GetProperty("ProductionMachine").GetBoolean());
            Assert.True(File.Exists(Path.Combine(config, "AtoMxConnectionSettings.json")));
            Assert.True(File.Exists(Path.Combine(config, "AtoMxCertificateSettings.json")));
            // The installed version is recorded from the package.
            Assert.Contains("\"Version\":\"1.3.0.0\"", File.ReadAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json")));

            // Services and their startup types in the service control manager.
            foreach (string name in new[] { "Identity", "CGS", "Hardware", "Application", "Telemetry", "System" })
            {
                Assert.Equal("auto", FactoryPc.State(instrument, $"scm/TalviTo.SMI.Services.{name}/start").Trim());
            }
            // Create registered it as auto; the setup disables it.
            Assert.Equal("disabled", FactoryPc.State(instrument, "scm/NVDisplay.ContainerLocalSystem/start").Trim());
            // "STATE" in the query output shows that the prerequisite services were created.
            Assert.Contains("STATE", TestInstrument.Tool("sc.exe", "query postgresql-x64-14"));
            Assert.Contains("STATE", TestInstrument.Tool("sc.exe", "query SplunkForwarder"));

            // Firewall rules, time, disk, network, assets.
            var rules = FactoryPc.State(instrument, "firewall/rules").Split('\n').Where(l => l.Length > 0).ToList();
            // With the shipped rules, Application comes before Hardware.
            Assert.Equal(2, rules.Count);
            Assert.StartsWith("name=CosMx Application\t", rules[0]);
            Assert.StartsWith("name=CosMx Hardware\t", rules[1]);
            using (var key = Registry.LocalMachine.OpenSubKey(FactoryPc.NtpClientKey)) Assert.Equal(1, key.GetValue("Enabled"));
            using (var key = Registry.LocalMachine.OpenSubKey(FactoryPc.W32TimeKey)) Assert.Equal(2, key.GetValue("Start"));
            // Any recorded resync is enough.
            Assert.NotEqual("", FactoryPc.State(instrument, "w32tm/resyncs"));
            Assert.Contains("select disk 1", FactoryPc.State(instrument, "diskpart/script-1.txt"));
            // The network step is given the new computer name.
            Assert.Equal("CosMx-1234", FactoryPc.State(instrument, "network/requests").Trim());
            Assert.True(File.Exists(Path.Combine(instrument.SmiHome, "Hardware", "Opticon.dll")));
            Assert.True(File.Exists(Path.Combine(instrument.SmiHome, "EngTool", "Opticon.dll")));
            // The shortcut file is expected to hold a TargetPath line pointing at the scripts
            // folder.
            Assert.Contains("TargetPath=" + Path.Combine(instrument.SmiHome, "scripts"), File.ReadAllText(Path.Combine(instrument.Root, "Desktop", "CosMx Scripts.lnk")));

            // The computer name from the serial's last four digits, then the reboot.
            Assert.Equal("CosMx-1234", FactoryPc.State(instrument, "kernel32/computername").Trim());
            FactoryPc.WaitUntil(() => FactoryPc.State(instrument, "shutdown/requests").Contains("restart 3"), "the reboot request");
        }

        [Fact]
        public void InvalidSerialAndNoPackageAreBothRefusedAndNothingRuns()
        {
            using var instrument = FactoryPc.Create();
            using var ui = FactoryPc.Open(instrument);

            // A month of 13 and no selected package: both problems must be reported, not only the
            // first.
            FactoryPc.Submit(ui, "2413A1234");

            var events = FactoryPc.Events(ui);
            Assert.Contains("Error|Invalid serial number 2413A1234. (YYMMHNNNN)", events);
            Assert.Contains("Error|No package file selected", events);
            Assert.DoesNotContain(events, l => l.Contains("Starting base installation process"));
            // The extraction worker was never started.
            Assert.False(ui.Do(() => ui.Control<BackgroundWorker>("_fileExtractionWorker").IsBusy));
            Assert.True(FactoryPc.ControlsBack(ui));
            // Only the scm folder, written by Create's own sc.exe calls, exists; no step touched
            // anything else.
            Assert.Equal(new[] { "scm" }, Directory.GetDirectories(instrument.State).Select(Path.GetFileName));
        }

        [Theory]
        [InlineData("text", "It cannot be read as a zip archive")]
        [InlineData("zip", "It has no VersionSettings.json at its root.")]
        [InlineData("older", "The upgrade path from 1.2.0.0 to 1.1.0.0 is not supported")]
        public void PackageThatCannotBeInstalledIsRefusedWithItsReasonAndThePathCleared(string kind, string reason)
        {
            using var instrument = FactoryPc.Create();
            string file = Path.Combine(instrument.Root, "CosMx.zip");
            if (kind == "text")
            {
                File.WriteAllText(file, "not a package");
            }
            else if (kind == "zip")
            {
                string folder = Path.Combine(instrument.Root, "nopackage", "scripts");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "Invoke-GeminiDeploy.ps1"), "exit 0");
                // Zipping the parent folder puts scripts/ at the archive root and no
                // VersionSettings.json beside it.
                ZipFile.CreateFromDirectory(Path.GetDirectoryName(folder), file);
            }
            else
            {
                File.WriteAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json"), "{\"Version\":\"1.2.0.0\"}");
                file = FactoryPc.Package(instrument, "1.1.0.0");
            }
            // The window is opened only after the files are in place.
            using var ui = FactoryPc.Open(instrument);

            FactoryPc.Validate(ui, file);

            // A refused package is a warning, not an error.
            Assert.Contains(FactoryPc.Events(ui), l => l.StartsWith("Warning|") && l.Contains(reason));
            Assert.Equal("", ui.Text("selectedFileTextBox"));
            Assert.True(FactoryPc.ControlsBack(ui));
        }

        [Fact]
        public void FailingPostgresScriptStopsTheRunAndClosingMeanwhileIsRefused()
        {
            using var instrument = FactoryPc.Create();
            string script = Path.Combine(instrument.Root, "FailingPostgreSQLControl.ps1");
            // The script prints a line, waits 3 seconds so the close attempt falls inside the run,
            // writes an error line to standard error and exits with 3.
            File.WriteAllText(script, "Write-Output 'Installing PostgreSQL'\nStart-Sleep -Seconds 3\n" +
                "[Console]::Error.WriteLine('PostgreSQL installer failed: disk full')\nexit 3\n");
            instrument.WriteSetupSettings(
                $"{{ \"ManufacturingSettings\": {{ \"AssetPaths\": {{ \"PrerequisiteScriptPostgres\": {JsonSerializer.Serialize(script)} }} }} }}");
            string package = FactoryPc.Package(instrument);
            using var ui = FactoryPc.Open(instrument);
            FactoryPc.Validate(ui, package);

            FactoryPc.Submit(ui, FactoryPc.SN);
            // Waiting for the script's first line makes sure the close happens while the step is
            // running.
            ui.WaitFor(() => FactoryPc.Has(ui, "Installing PostgreSQL"), "the Postgres script to run");
            ui.Do(() => ui.Form.Close());
            Assert.Contains("Warning|Close action blocked until configuration completes.", FactoryPc.Events(ui));
            // The window must stay open while the run goes on.
            Assert.False(ui.Closed);
            FactoryPc.WaitForEnd(ui);

            var events = FactoryPc.Events(ui);
            // Lines written to standard error are logged as errors prefixed with the script name.
            Assert.Contains("Error|FailingPostgreSQLControl.ps1: PostgreSQL installer failed: disk full", events);
            // The failure message carries the script's output, including its standard output line.
            Assert.Contains(events, l => l.StartsWith("Error|Base installation process failed: ") && l.Contains("Installing PostgreSQL"));
            // The failing step still logs its End line.
            Assert.Contains("Information|End Progress Install", events);
            // Nothing after the failing step runs: no Splunk Install, no success and no reboot.
            Assert.DoesNotContain(events, l => l.Contains("Begin Splunk Install") || l.Contains("Base installation success") || l.Contains("Begin Reboot"));
            Assert.True(FactoryPc.ControlsBack(ui));
            Assert.Equal("", FactoryPc.State(instrument, "shutdown/requests"));

            ui.Do(() => ui.Form.Close());
            // Once the run has ended, the same close goes through.
            FactoryPc.WaitUntil(() => ui.Closed, "the window to close once the run ended");
        }

        [Fact]
        public void ContextMenuOpensTodaysLogAndTheSettingsFilesOrWarnsWhenOneIsMissing()
        {
            using var instrument = FactoryPc.Create();
            using var ui = FactoryPc.Open(instrument);
            // Each menu item mapped to the title used in its warning.
            var items = new Dictionary<string, string>
            {
                ["openInstrumentSettingsItem"] = "Instrument Settings",
                ["openDashSettingsItem"] = "Dash Instrument Settings",
                ["openAtoMxConnectionSettingsItem"] = "AtoMx Connection Settings",
            };
            // PerformClick has to run on the UI thread.
            void Click(string item) => ui.Do(() => ui.Control<ToolStripMenuItem>(item).PerformClick());

            foreach (string item in items.Keys)
            {
                Click(item);
            }
            var events = FactoryPc.Events(ui);
            foreach (string title in items.Values)
            {
                // Without the files, each item only warns.
                Assert.Contains($"Warning|{title} file does not exist", events);
            }

            // The warnings went to today's log, so it exists; the settings files are made now.
            string config = instrument.Config;
            foreach (string file in new[] { "InstrumentSettings.json", "DashInstrumentSettings_local.json", "AtoMxConnectionSettings.json" })
            {
                File.WriteAllText(Path.Combine(config, file), "{}");
            }
            // The file name carries today's date as yyyyMMdd.
            FactoryPc.WaitUntil(() => File.Exists(Path.Combine(instrument.Logs, $"CosMxSetupBootstrapper-{DateTime.Now:yyyyMMdd}.txt")), "today's log");
            // Clearing empties the list, so only the events from the clicks below are checked
            // next.
            Click("clearEventsItem");
            Assert.Empty(FactoryPc.Events(ui));

            foreach (string item in items.Keys.Concat(new[] { "openLogItem" }))
            {
                Click(item);
            }
            // Opened with the system's opener; Mono 6.8 here cannot, and says so as a warning.
            events = FactoryPc.Events(ui);
            Assert.DoesNotContain(events, l => l.Contains("does not exist"));
            // In this environment the system's opener fails, so every click must end in a "Failed
            // to open" warning.
            Assert.All(events, l => Assert.StartsWith("Warning|Failed to open ", l));
        }
    }
}
