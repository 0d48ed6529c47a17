/*
 * Shared helpers and end-to-end tests for the upgrade phase of the installer's main window. Run
 * sets up each scenario in a fixed order: Install lays down an installed version and instrument
 * settings, Package and Settings write the setup settings, AddServices registers the services
 * through sc.exe, and Open builds the host and its MainForm. Start and WaitForEnd then drive one
 * run, after which Pictures, Errors, Events, Installed, State and Pid read back the outcome.
 * UpgradeTests compares service process ids taken before and after a run to tell which services
 * were restarted, and reads the deploy action log and result file to tell what was installed.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO.Compression;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using TalviTo.SMI.Tools.Install.Bootstrapper;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The instrument and main-window run that the upgrade and install phase tests share: an installed
    /// instrument made from the sample package, its services under the sc.exe stand-in, and
    /// MainForm as the host builds it.
    /// </summary>
    internal static class Run
    {
        /// <summary>
        /// Serial number written into InstrumentSettings.json; the upgrade test expects the
        /// configuration backup zip to be named with it.
        /// </summary>
        public const string SN = "2401A1234";
        public const string Postgres = "postgresql-x64-14";
        /// <summary>
        /// Each name gets the prefix "TalviTo.SMI.Services." when its pid is looked up, and each
        /// port is handed to AddService for that service.
        /// </summary>
        public static readonly (string Name, int Port)[] Services =
            { ("Identity", 5101), ("CGS", 5102), ("Hardware", 5103), ("Application", 5104), ("Telemetry", 5105) };

        /// <summary>
        /// setupsettings.json for a run: quick, real service stop and start, no browser, no
        /// closing, no completion dialog, no firmware or driver update; then the package given as
        /// LocalUpdatePath and the given JSON objects merged over it in turn.
        /// </summary>
        public static string Settings(string? package = null, params string[] json)
        {
            // Parsed anew on each call, so every caller gets its own tree to merge into and no
            // call sees another call's changes.
            var settings = JsonNode.Parse(@"{ ""GeneralSettings"": { ""BackgroundWorkerTimeoutSeconds"": 0, ""UseFakeStopServices"": false,
                ""UseFakeStartServices"": false, ""LaunchBrowser"": false, ""AutoCloseOnSuccess"": false, ""FormSettings"": { ""ShowUpgradeCompleteDialog"": false } },
                ""PostInstallSettings"": { ""UpdateSMIBoardFirmware"": false, ""UpdateNvidiaRTXDrivers"": false } }")!.AsObject();
            if (package != null)
            {
                // LocalUpdatePath is set before the fragments are merged, so a fragment can still
                // override it.
                settings["LocalUpdatePath"] = package;
            }
            foreach (string part in json)
            {
                // Fragments merge left to right, so a later fragment wins on the same key:
                // Settings(null, "{\"GeneralSettings\":{\"LaunchBrowser\":true}}") changes only
                // LaunchBrowser and keeps every other GeneralSettings key of the base.
                Merge(settings, JsonNode.Parse(part)!.AsObject());
            }
            return settings.ToJsonString();
        }

        /// <summary>
        /// Merges source into target recursively: when both sides hold an object under a key, their
        /// keys are merged one by one; any other value, including an array or null, replaces the
        /// target's value as a whole.
        /// </summary>
        private static void Merge(JsonObject target, JsonObject source)
        {
            // ToList takes a snapshot first, because the loop removes entries from source and a
            // JsonObject cannot be changed while it is enumerated.
            foreach (var pair in source.ToList())
            {
                // A JsonNode can have only one parent, so the value must be detached from source
                // before it is assigned into target; without this the assignment throws
                // InvalidOperationException.
                source.Remove(pair.Key);
                if (pair.Value is JsonObject child && target[pair.Key] is JsonObject existing)
                {
                    Merge(existing, child);
                }
                else
                {
                    target[pair.Key] = pair.Value;
                }
            }
        }

        public static string Package(TestInstrument instrument, string version)
        {
            // The package zip is built inside the instrument's root, so it goes away with the
            // instrument; Exec fails the test if the script exits with a non-zero code.
            string file = Path.Combine(instrument.Root, $"CosMx-{version}.zip");
            Exec("bash", $"\"{TestInstrument.RepoRoot}/stubs/make-package.sh\" {version} \"{file}\"");
            return file;
        }

        /// <summary>
        /// An instrument with the given version installed (the sample package extracted into
        /// smi_home; none for "0.0.0.0") and its instrument settings.
        /// </summary>
        public static void Install(TestInstrument instrument, string version = "1.2.0.0", string machineType = "Hardware")
        {
            if (version != "0.0.0.0")
            {
                ZipFile.ExtractToDirectory(Package(instrument, version), instrument.SmiHome);
            }
            File.WriteAllText(Path.Combine(instrument.Config, "InstrumentSettings.json"),
                $@"{{ ""InstrumentSN"": ""{SN}"", ""MachineType"": ""{machineType}"", ""AtomxEnvironment"": ""Production"" }}");
        }

        /// <summary>
        /// Registers Postgres and the instrument services with the sc.exe stand-in and, with
        /// start, starts them.
        /// </summary>
        public static void AddServices(TestInstrument instrument, bool start = true)
        {
            // The Postgres service runs a sleep of int.MaxValue seconds, so its process stays
            // alive for the whole test and keeps one pid that can be compared before and after a
            // run.
            TestInstrument.Tool("sc.exe", $"create {Postgres} binPath= \"sleep 2147483647\" start= auto");
            // With start false every service is only registered and stays stopped, which the
            // clean-install test relies on.
            if (start)
            {
                TestInstrument.Tool("sc.exe", $"start {Postgres}");
            }
            foreach (var (name, port) in Services)
            {
                instrument.AddService(name, port, start);
            }
        }

        /// <summary>
        /// The CGS database of ConnectionSettings.SqlLiteConnection with the given batches.
        /// </summary>
        public static string Database(TestInstrument instrument, params (string Name, string Status)[] batches)
        {
            // Lives under SmiLocal/Data; the directory is created first because a fresh instrument
            // may not have it.
            string file = Path.Combine(instrument.SmiLocal, "Data", "CGS.db");
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            // With pooling off, disposing the connection really closes the file, so the code under
            // test can open or replace it afterwards.
            using var connection = new SqliteConnection($"Data Source={file};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            // One batch runs the CREATE and then one INSERT per tuple; with no tuples only the
            // empty table is made. Running this on a file that already has the table fails.
            command.CommandText = "CREATE TABLE Batches (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, Status TEXT NOT NULL, CreatedUtc TEXT NOT NULL, CompletedUtc TEXT);"
                + string.Concat(batches.Select(b => $"INSERT INTO Batches (Name, Status, CreatedUtc) VALUES ('{b.Name}', '{b.Status}', '2026-01-01');"));
            command.ExecuteNonQuery();
            return file;
        }

        public static string? Pid(TestInstrument instrument, string service)
        {
            string file = Path.Combine(instrument.State, "scm", service, "pid");
            // Null when no pid file exists, i.e. the service was never started; trimming drops the
            // trailing newline so pids compare as plain strings.
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        /// <summary>
        /// True when the sc.exe query output contains RUNNING anywhere, which holds for a started
        /// service and not for a stopped one.
        /// </summary>
        public static bool Running(string service) => TestInstrument.Tool("sc.exe", $"query {service}").Contains("RUNNING");

        public static string Installed(TestInstrument instrument) => File.ReadAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json"));

        public static string State(TestInstrument instrument, string file)
        {
            string path = Path.Combine(instrument.State, file);
            // A missing file reads as "", so a run that deployed nothing can be asserted with an
            // empty action log.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Builds the host as Program does and shows its MainForm.
        /// </summary>
        public static Ui Open(TestInstrument instrument)
        {
            // BuildHost must come before Get<MainForm>, since the form is taken from the host's
            // services; the factory is handed to Ui, which decides when to create it.
            instrument.BuildHost();
            return new Ui(() => instrument.Get<MainForm>());
        }

        /// <summary>
        /// Waits for the version check to allow the start, then presses "Start Installation".
        /// </summary>
        public static void Start(Ui ui)
        {
            // Pressing earlier would hit a disabled button, and PerformClick does nothing while
            // the button is disabled.
            ui.WaitFor(() => ui.Control<Button>("buttonStartInstall").Enabled, "the version check to allow the start");
            ui.Do(() => ui.Control<Button>("buttonStartInstall").PerformClick());
        }

        /// <summary>
        /// Waits until the window closes or its controls come back.
        /// </summary>
        public static void WaitForEnd(Ui ui) => ui.WaitFor(() => ui.Control<Button>("buttonStartInstall").Enabled, "the run to end", 120);

        /// <summary>
        /// Each step's picture: P(ass), F(ail) or . (paused, not run); rows 0-6 from PreInstall to
        /// the browser.
        /// </summary>
        public static string Pictures(Ui ui) => ui.Do(() => string.Concat(Enumerable.Range(0, 7).Select(row =>
        {
            // Rows are named pictureBox0 to pictureBox6.
            var image = ui.Control<PictureBox>("pictureBox" + row).Image;
            // A plain reference comparison, since Image does not overload ==: only the very Bitmap
            // instances held in the form's _passMark and _failMark fields count, and an
            // equal-looking copy would read as '.'.
            return image == Ui.Field<Bitmap>(ui.Form, "_passMark") ? 'P' : image == Ui.Field<Bitmap>(ui.Form, "_failMark") ? 'F' : '.';
        })));

        /// <summary>
        /// The seven error labels joined with " | ", used as assertion messages so a failed run
        /// shows why each step failed.
        /// </summary>
        public static string Errors(Ui ui) => string.Join(" | ", Enumerable.Range(0, 7).Select(row => ui.Text("labelProgressError" + row)));

        /// <summary>
        /// Reads the third column of each event row, which holds the message text the tests match
        /// against.
        /// </summary>
        public static List<string> Events(Ui ui) => ui.Do(() =>
            ui.Control<ListView>("listViewEvents").Items.Cast<ListViewItem>().Select(item => item.SubItems[2].Text).ToList());

        /// <summary>
        /// Polls every 100 ms; the condition is checked before the deadline, so a condition that
        /// becomes true just before the timeout still passes.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), $"timed out waiting for {what}");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Ends the browser stand-ins that this test process started (its own children only).
        /// </summary>
        public static void EndBrowsers()
        {
            // Compared as a string against the parent-pid field of /proc/<pid>/stat.
            string self = Process.GetCurrentProcess().Id.ToString();
            // Only numeric /proc entries are processes; entries such as /proc/self or /proc/sys
            // are skipped.
            foreach (string dir in Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0])))
            {
                try
                {
                    string stat = File.ReadAllText(Path.Combine(dir, "stat"));
                    // In stat the command name sits in parentheses and may itself contain ')', so
                    // the text after the last ')' is taken: "4321 (chrome.exe) S 4000 ..." gives
                    // "S 4000 ...", and field 1 is the parent pid 4000. Only browser processes
                    // whose parent is this test process are ended.
                    if (File.ReadAllText(Path.Combine(dir, "comm")).Trim() == "chrome.exe" && stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == self)
                    {
                        Process.GetProcessById(int.Parse(Path.GetFileName(dir))).Kill();
                    }
                }
                catch (Exception)
                {
                    // The process ended meanwhile.
                }
            }
        }

        /// <summary>
        /// The setup-server stand-in on 127.0.0.1:8300 serving CosMx/latest.json naming version
        /// and, with package, CosMx/&lt;version&gt;/CosMx-&lt;version&gt;.zip.
        /// </summary>
        public static Process Server(TestInstrument instrument, string version, bool package = true)
        {
            // The server serves instrument.Root/server, so files under server/<product> map to
            // URLs under /<product>/.
            string dir = Path.Combine(instrument.Root, "server", "CosMx");
            Directory.CreateDirectory(Path.Combine(dir, version));
            File.WriteAllText(Path.Combine(dir, "latest.json"), $@"{{ ""Version"": ""{version}"" }}");
            if (package)
            {
                // With package false the zip is left out, so latest.json names a version whose
                // download is missing.
                File.Copy(Package(instrument, version), Path.Combine(dir, version, $"CosMx-{version}.zip"));
            }
            // Standard output is redirected so the first line can be read below; the port 8300 is
            // fixed, so two of these servers cannot run at once.
            var server = Process.Start(new ProcessStartInfo("mono",
                $"\"{TestInstrument.RepoRoot}/stubs/out/InstrumentService.exe\" --name SetupServer --url http://127.0.0.1:8300/ --root \"{instrument.Root}/server\"")
                { UseShellExecute = false, RedirectStandardOutput = true })!;
            // It says so once it listens; it ends when the port is taken.
            Assert.StartsWith("SetupServer: listening", server.StandardOutput.ReadLine());
            return server;
        }

        private static void Exec(string file, string args)
        {
            // UseShellExecute false starts the program directly, without a shell.
            using var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false })!;
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }

    /// <summary>
    /// The upgrade phase of "Start Installation" (pre-installation checks, closing the
    /// browser, stopping the services, applying the update) through MainForm's worker.
    /// </summary>
    public class UpgradeTests
    {
        /// <summary>
        /// Maps each service's full name, plus Postgres, to its current pid or null; comparing two
        /// snapshots shows which services got a new process.
        /// </summary>
        private static Dictionary<string, string?> Pids(TestInstrument instrument) =>
            Run.Services.Select(s => "TalviTo.SMI.Services." + s.Name).Append(Run.Postgres).ToDictionary(name => name, name => Run.Pid(instrument, name));

        [Fact]
        public void LocalPackageUpgradesAnIdleInstalledInstrument()
        {
            using var instrument = new TestInstrument();
            Run.Install(instrument, "1.2.0.0");
            string package = Run.Package(instrument, "1.3.0.0");
            instrument.WriteSetupSettings(Run.Settings(package));
            Run.AddServices(instrument);
            var before = Pids(instrument);
            // Started by this process, so it is this test's child; the run must end it.
            var browser = Process.Start(new ProcessStartInfo("chrome.exe", "http://127.0.0.1:5801/") { UseShellExecute = false })!;
            string cache = Path.Combine(instrument.State, "chrome", "cache", "Cache_Data");
            // The cache directory is created so the test can check that the run removes it.
            Directory.CreateDirectory(cache);
            try
            {
                using var ui = Run.Open(instrument);
                Run.Start(ui);
                Run.WaitForEnd(ui);

                // Every row must be P; the message shows the actual rows and every error text when
                // one is not.
                Assert.True("PPPPPPP" == Run.Pictures(ui), Run.Pictures(ui) + " " + Run.Errors(ui));
                var events = Run.Events(ui);
                Assert.Contains("CosMx 1.2.0.0 uninstall", events);
                Assert.Contains("CosMx 1.3.0.0 install", events);
                Assert.Contains("CosMx 1.3.0.0 start", events);
                Assert.Contains("1.3.0.0", Run.Installed(instrument));
                // The action log proves the order: the old version is removed before the new one
                // is installed and started.
                Assert.Equal("uninstall 1.2.0.0\ninstall 1.3.0.0\nstart 1.3.0.0\n", Run.State(instrument, "deploy/actions"));
                // Each service with a StopOrder was stopped (it runs again, started anew by the
                // install phase); Postgres (StopOrder -1) was left running.
                var after = Pids(instrument);
                Assert.All(Run.Services, s => Assert.NotEqual(before["TalviTo.SMI.Services." + s.Name], after["TalviTo.SMI.Services." + s.Name]));
                Assert.Equal(before[Run.Postgres], after[Run.Postgres]);
                Assert.True(browser.HasExited, "the browser was not closed");
                Assert.False(Directory.Exists(cache), "the browser cache was not cleared");
                // Exactly one configuration backup named with the serial number must exist.
                Assert.Single(Directory.GetFiles(Path.Combine(instrument.SmiLocal, "Backup", "Configuration"), $"{Run.SN}_Configuration_*.zip"));
                Assert.Contains(@"""Result"": true", File.ReadAllText(Path.Combine(instrument.Config, "InstallResult.json")));
            }
            finally
            {
                // Ends the browser even when an assertion failed, so it does not outlive the test.
                if (!browser.HasExited) browser.Kill();
            }
        }

        /// <summary>
        /// Each case makes one service fail a different pre-installation check; the reason is the
        /// text the run must report.
        /// </summary>
        [Theory]
        [InlineData("busy", "Application service is not idle. Current state: Busy")]
        [InlineData("stopped", "Identity service is not running. Current state: STOPPED")]
        public void PreInstallFailureStopsAndInstallsNothing(string fault, string reason)
        {
            using var instrument = new TestInstrument();
            Run.Install(instrument, "1.2.0.0");
            string package = Run.Package(instrument, "1.3.0.0");
            instrument.WriteSetupSettings(Run.Settings(package));
            Run.AddServices(instrument);
            if (fault == "busy")
            {
                // Application stays running with the same pid but reports Busy.
                instrument.WriteServiceState("Application", "Busy");
            }
            else
            {
                // Identity is stopped before the "before" pids are taken, so its missing pid
                // counts as unchanged.
                TestInstrument.Tool("sc.exe", "stop TalviTo.SMI.Services.Identity");
            }
            var before = Pids(instrument);

            using var ui = Run.Open(instrument);
            Run.Start(ui);
            Run.WaitForEnd(ui);

            // Row 0 fails and no later step runs.
            Assert.Equal("F......", Run.Pictures(ui));
            Assert.Contains(reason, ui.Text("labelProgressError0"));
            // Unchanged pids show that no service was stopped or restarted.
            Assert.Equal(before, Pids(instrument));
            Assert.Contains("1.2.0.0", Run.Installed(instrument));
            // An empty action log means nothing was uninstalled or installed.
            Assert.Equal("", Run.State(instrument, "deploy/actions"));
            string result = File.ReadAllText(Path.Combine(instrument.Config, "InstallResult.json"));
            Assert.Contains(@"""Result"": false", result);
            Assert.Contains(reason, result);
        }

        [Fact]
        public void CleanInstallSkipsTheChecksOfAnInstalledInstrument()
        {
            using var instrument = new TestInstrument();
            Run.Install(instrument, "0.0.0.0");
            string package = Run.Package(instrument, "1.3.0.0");
            instrument.WriteSetupSettings(Run.Settings(package));
            // Registered but not running, as the software's installer leaves them: every check of
            // a running instrument would fail if it ran.
            Run.AddServices(instrument, start: false);

            using var ui = Run.Open(instrument);
            Assert.Equal("0.0.0.0", ui.Text("labelVersionValue"));
            Run.Start(ui);
            Run.WaitForEnd(ui);

            // Rows 1 and 2 stay unmarked because those steps do not run on a clean install, while
            // every other step passes.
            Assert.True("P..PPPP" == Run.Pictures(ui), Run.Pictures(ui) + " " + Run.Errors(ui));
            Assert.Contains("1.3.0.0", Run.Installed(instrument));
            Assert.Equal("install 1.3.0.0\nstart 1.3.0.0\n", Run.State(instrument, "deploy/actions"));
            // No Backup directory at all means no configuration was backed up.
            Assert.False(Directory.Exists(Path.Combine(instrument.SmiLocal, "Backup")), "a clean install backed up a configuration");
        }

        [Fact]
        public void OnlineUpgradeInstallsTheSetupServersPackage()
        {
            // No LocalUpdatePath, so the run takes the package from the server started below.
            using var instrument = new TestInstrument(Run.Settings());
            Run.Install(instrument, "1.2.0.0");
            Run.AddServices(instrument);
            using var server = Run.Server(instrument, "1.3.0.0");
            try
            {
                using var ui = Run.Open(instrument);
                Run.Start(ui);
                Run.WaitForEnd(ui);

                Assert.True("PPPPPPP" == Run.Pictures(ui), Run.Pictures(ui) + " " + Run.Errors(ui));
                Assert.Equal("1.3.0.0", ui.Text("labelVersionLatestValue"));
                var events = Run.Events(ui);
                Assert.Contains(events, e => e.StartsWith("Downloaded 100%"));
                Assert.Contains("CosMx 1.3.0.0 install", events);
                Assert.Contains("1.3.0.0", Run.Installed(instrument));
                Assert.Equal("uninstall 1.2.0.0\ninstall 1.3.0.0\nstart 1.3.0.0\n", Run.State(instrument, "deploy/actions"));
                // The downloaded zip stays in the downloads directory of the state folder after
                // the run.
                Assert.True(File.Exists(Path.Combine(instrument.State, "downloads", "CosMx-1.3.0.0.zip")));
            }
            finally
            {
                // Ends the server even on failure, so port 8300 is free for the next test.
                if (!server.HasExited) server.Kill();
            }
        }
    }
}
