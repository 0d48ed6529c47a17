/*
 * Tests of the main window's upgrade compatibility check, run against a setup server on a free
 * local port or against a local package. SetupServer writes a latest.json and optionally the
 * matching package zip into a temporary root, starts the server on that root, and deletes the root
 * on Dispose. Instrument builds setup settings from the repository's setupsettings.local.json with
 * the server address moved to the chosen port; Open builds the host and form. Each test then waits
 * until the check worker is idle and a given event has appeared before asserting on the controls.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using TalviTo.SMI.Tools.Install.Bootstrapper;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// A test's online setup server: the instrument-service stand-in serving Root
    /// (CosMx/latest.json, CosMx/&lt;v&gt;/CosMx-&lt;v&gt;.zip) on a free port of 127.0.0.1.
    /// </summary>
    internal sealed class SetupServer : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// A fresh directory under the temp folder for each server, so servers in parallel tests
        /// never share files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cosmx-tests", "server-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public SetupServer(string latest, string? package)
        {
            Directory.CreateDirectory(Path.Combine(Root, "CosMx"));
            // latest.json names the version the check treats as the newest; with package null,
            // that version's zip is never created.
            File.WriteAllText(Path.Combine(Root, "CosMx", "latest.json"), $"{{\"Version\":\"{latest}\"}}");
            if (package != null)
            {
                // Goes to <Root>/CosMx/<version>/CosMx-<version>.zip, the layout the check
                // downloads from.
                VersionCheckTests.Package(package, Path.Combine(Root, "CosMx", package, $"CosMx-{package}.zip"));
            }
            // Binding port 0 makes the system pick a free port; the listener is stopped right away
            // so the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("mono", $"\"{TestInstrument.RepoRoot}/stubs/out/InstrumentService.exe\" --name SetupServer --url http://127.0.0.1:{Port}/ --root \"{Root}\"")
            { UseShellExecute = false, RedirectStandardOutput = true })!;
            // ReadLine blocks until the server writes its first line, so the server is listening
            // before the constructor returns.
            process.StandardOutput.ReadLine(); // "SetupServer: listening on ..."
        }

        public void Dispose()
        {
            // The process is ended and awaited before its root is deleted, so it no longer holds
            // the directory when it is removed.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// MainForm's upgrade compatibility check (backgroundWorkerVersionCheck), online and
    /// from a local package, through the host as Program builds it.
    /// </summary>
    public class VersionCheckTests
    {
        private const string Passed = "Upgrade compatibility check passed";

        public static string Package(string version, string file)
        {
            // Creates the target directory first, since the server layout puts each zip in a
            // per-version folder.
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            using var make = Process.Start("bash", $"\"{TestInstrument.RepoRoot}/stubs/make-package.sh\" {version} \"{file}\"")!;
            make.WaitForExit();
            return file;
        }

        /// <summary>
        /// An instrument with version installed and setupsettings.json for a quick check with the
        /// event list: the setup-server settings of setupsettings.local.json moved to port (9:
        /// nothing listens), then the root fragment (", \"Key\": value").
        /// </summary>
        private static TestInstrument Instrument(string installed, int port = 9, string root = "")
        {
            // Only the SetupUri and UpdateUrls values are copied from the repository template, so
            // the tests follow its addresses without taking its other settings.
            var template = JsonNode.Parse(File.ReadAllText(Path.Combine(TestInstrument.RepoRoot, "setupsettings.local.json")))!;
            var instrument = new TestInstrument($@"{{ ""GeneralSettings"": {{ ""BackgroundWorkerTimeoutSeconds"": 0, ""ShowEvents"": true }},
                ""InstallOnlineSettings"": {{ ""SetupUri"": {template["InstallOnlineSettings"]!["SetupUri"]!.ToJsonString()} }},
                ""NetworkManagementSettings"": {{ ""UpdateUrls"": {template["NetworkManagementSettings"]!["UpdateUrls"]!.ToJsonString()} }} {root} }}"
                .Replace(":8300/", $":{port}/"));
            // Overwrites the installed version that the check compares against the latest version.
            File.WriteAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json"), $"{{\"Version\":\"{installed}\"}}");
            return instrument;
        }

        private static Ui Open(TestInstrument instrument)
        {
            instrument.BuildHost();
            return new Ui(() => instrument.Get<MainForm>());
        }

        /// <summary>
        /// Local mode is on and software update is allowed, but online update is not, so the form
        /// opens in local mode without an online check.
        /// </summary>
        private static void LocalAccess(TestInstrument instrument) => File.WriteAllText(Path.Combine(instrument.Config, "LocalAccessSettings.json"),
            @"{ ""EnableLocalMode"": true, ""AdministrationSettings"": { ""EnableSoftwareUpdate"": true, ""EnableOnlineSoftwareUpdate"": false } }");

        private static List<string> Events(Ui ui) => ui.Do(() =>
            ui.Control<ListView>("listViewEvents").Items.Cast<ListViewItem>().Select(item => item.SubItems[2].Text).ToList());

        private static bool Enabled(Ui ui, string control) => ui.Do(() => ui.Control<Control>(control).Enabled);

        /// <summary>
        /// Waits until the check has ended with an event holding text.
        /// </summary>
        private static void WaitForCheck(Ui ui, string text) => ui.WaitFor(() =>
            !ui.Control<BackgroundWorker>("backgroundWorkerVersionCheck").IsBusy && Events(ui).Any(e => e.Contains(text)), $"the check to end with '{text}'");

        private static void AssertLocalMode(Ui ui)
        {
            // Checked and read in one ui.Do call, so both values come from the same moment.
            Assert.True(ui.Do(() => ui.Control<RadioButton>("radioButtonLocalMode").Checked && ui.Control<TextBox>("textBoxLocalPath").Visible));
            Assert.False(Enabled(ui, "radioButtonCloudMode"));
        }

        [Fact]
        public void OnlineNewerVersionEnablesStart()
        {
            using var server = new SetupServer("1.3.0.0", "1.3.0.0");
            using var instrument = Instrument("1.2.0.0", server.Port);
            using var ui = Open(instrument);

            WaitForCheck(ui, Passed);
            Assert.Equal("1.3.0.0", ui.Text("labelVersionLatestValue"));
            Assert.True(Enabled(ui, "buttonStartInstall"));
            // Subset allows extra events; these four steps must each appear.
            Assert.Subset(new HashSet<string>(Events(ui)), new HashSet<string> { "Confirming network communication",
                "Confirming online software update resources are available", "Checking if the installer supports the current installed version",
                "Checking if the installer supports the current upgrade path" });
        }

        [Fact]
        public void ServerDownSwitchesToLocalMode()
        {
            // Port 9 is left as is, so the network step fails.
            using var instrument = Instrument("1.2.0.0");
            using var ui = Open(instrument);

            WaitForCheck(ui, "Possible correction is to check network connection");
            AssertLocalMode(ui);
            Assert.False(Enabled(ui, "buttonStartInstall"));
            // With no server answer the latest version stays "N/A".
            Assert.Equal("N/A", ui.Text("labelVersionLatestValue"));
        }

        [Fact]
        public void MissingUrlWarnsAndBlocksStart()
        {
            using var server = new SetupServer("1.3.0.0", null);
            using var instrument = Instrument("1.2.0.0", server.Port);
            using var ui = Open(instrument);

            WaitForCheck(ui, "Online software update resources are not available");
            // The missing zip is reported with its full URL and a 404, while latest.json was found
            // and raises no error.
            Assert.Contains($"'http://127.0.0.1:{server.Port}/CosMx/1.3.0.0/CosMx-1.3.0.0.zip': NotFound (404).", Events(ui));
            Assert.DoesNotContain(Events(ui), e => e.Contains("latest.json'"));
            Assert.False(Enabled(ui, "buttonStartInstall"));
            AssertLocalMode(ui);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LatestNotNewerBlocksStartUnlessForced(bool force)
        {
            using var server = new SetupServer("1.3.0.0", "1.3.0.0");
            // Installed and latest are the same version; only the Force key differs between the
            // two cases.
            using var instrument = Instrument("1.3.0.0", server.Port, force ? @", ""Force"": true" : "");
            using var ui = Open(instrument);

            if (force)
            {
                // The forced case has no failure event to wait for, so it waits for the button
                // itself.
                ui.WaitFor(() => ui.Control<Button>("buttonStartInstall").Enabled, "the forced check to allow the start");
            }
            else
            {
                WaitForCheck(ui, "The upgrade path from 1.3.0.0 to 1.3.0.0 is not supported");
                Assert.False(Enabled(ui, "buttonStartInstall"));
            }
            Assert.Equal("1.3.0.0", ui.Text("labelVersionLatestValue"));
        }

        [Fact]
        public void LocalAccessSettingsOpenInLocalMode()
        {
            using var instrument = Instrument("1.2.0.0");
            LocalAccess(instrument);
            using var ui = Open(instrument);

            AssertLocalMode(ui);
            Assert.Equal("Select a local CosMx update package, then click 'Start Installation' to upgrade.", ui.Text("labelUpdateInstructions"));
            // The check worker is not running and no online check event exists, so opening in
            // local mode did not start an online check.
            Assert.False(ui.Do(() => ui.Control<BackgroundWorker>("backgroundWorkerVersionCheck").IsBusy));
            Assert.DoesNotContain(Events(ui), e => e.Contains("Checking Online"));
            Assert.False(Enabled(ui, "buttonStartInstall"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LocalPackageIsChecked(bool valid)
        {
            using var instrument = Instrument("1.2.0.0");
            LocalAccess(instrument);
            string file = Path.Combine(instrument.Root, "CosMx-1.3.0.0.zip");
            if (valid)
            {
                Package("1.3.0.0", file);
            }
            else
            {
                // A file that exists but is not a zip, so the failure comes from the package check
                // and not from a missing file.
                File.WriteAllText(file, "not a package");
            }
            using var ui = Open(instrument);

            // Setting the text, with no other action, is what starts the local check.
            ui.Do(() => ui.Control<TextBox>("textBoxLocalPath").Text = file);
            WaitForCheck(ui, valid ? Passed : "The selected file is not a valid update package.");
            Assert.Equal(valid, Enabled(ui, "buttonStartInstall"));
            // An invalid package empties the path box, and the latest version returns to N/A.
            Assert.Equal(valid ? file : "", ui.Text("textBoxLocalPath"));
            Assert.Equal(valid ? "1.3.0.0" : "N/A", ui.Text("labelVersionLatestValue"));
        }

        [Fact]
        public void PathChangedDuringACheckIsCheckedWhenItEnds()
        {
            using var instrument = Instrument("1.2.0.0");
            LocalAccess(instrument);
            string valid = Package("1.3.0.0", Path.Combine(instrument.Root, "CosMx-1.3.0.0.zip"));
            string invalid = Path.Combine(instrument.Root, "CosMx-1.4.0.0.zip");
            File.WriteAllText(invalid, "not a package");
            using var ui = Open(instrument);

            // Both paths are set in one ui.Do call, so the second change arrives while the first
            // check may still be running; the outcome must reflect the last path.
            ui.Do(() =>
            {
                ui.Control<TextBox>("textBoxLocalPath").Text = valid;
                ui.Control<TextBox>("textBoxLocalPath").Text = invalid;
            });
            WaitForCheck(ui, "The selected file is not a valid update package.");
            Assert.False(Enabled(ui, "buttonStartInstall"));
            // The invalid path was the one checked, and the path box is emptied.
            Assert.Equal("", ui.Text("textBoxLocalPath"));
        }

        [Fact]
        public void LocalUpdatePathOpensInLocalModeAndIsChecked()
        {
            using var instrument = Instrument("1.2.0.0");
            string file = Package("1.3.0.0", Path.Combine(instrument.Root, "CosMx-1.3.0.0.zip"));
            // LocalUpdatePath in the setup settings makes the form open in local mode with that
            // package already selected.
            instrument.WriteSetupSettings($@"{{ ""GeneralSettings"": {{ ""BackgroundWorkerTimeoutSeconds"": 0, ""ShowEvents"": true }}, ""LocalUpdatePath"": ""{file}"" }}");
            using var ui = Open(instrument);

            WaitForCheck(ui, Passed);
            AssertLocalMode(ui);
            Assert.Equal(file, ui.Text("textBoxLocalPath"));
            Assert.Equal("1.3.0.0", ui.Text("labelVersionLatestValue"));
            Assert.True(Enabled(ui, "buttonStartInstall"));
            // The event shows that the local check ran, not the online one.
            Assert.Contains("Checking Local upgrade version compatibility", Events(ui));
        }
    }
}
