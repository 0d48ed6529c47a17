/*
 * Drives the bootstrapper adapter's pre-installation checks, service stopping, browser closing and
 * update deployment through failing and succeeding setups. Instrument installs through Run and
 * rewrites setupsettings.json so only the named checks are on, plus any extra JSON. Adapter then
 * builds the host from those settings and resolves IBootStrapperAdapter, so settings must be final
 * before Adapter is called. Each test arranges services, databases, archives or deploy marker
 * files in the instrument's folders, calls one adapter method synchronously, and asserts on
 * Result, FailureReason and the state the instrument is left in.
 */
using System.IO.Compression;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Install.Bootstrapper.ServiceAdapters;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The rules and error paths of the upgrade steps, through the BootStrapperAdapter
    /// that the host builds.
    /// </summary>
    public class UpgradeRulesTests
    {
        /// <summary>
        /// All twelve pre-installation check settings; each is written explicitly as true or false,
        /// so none keeps the template's value.
        /// </summary>
        private static readonly string[] Checks = { "CheckDiskSpace", "CheckNetworkCommunication", "EnsureServicesRunning", "CheckIdleState",
            "CheckHardwareIdleState", "BatchCompleteness", "BackupConfiguration", "BackupDatabase", "CheckEnvironmentState",
            "CheckDeviceSerialNumber", "CheckLocalConfigDependency", "DeletePreviousInstalls" };

        /// <summary>
        /// An installed instrument (1.2.0.0) whose pre-installation runs only the given checks.
        /// </summary>
        private static TestInstrument Instrument(string checks, string json = "{}")
        {
            var instrument = new TestInstrument();
            Run.Install(instrument);
            // Turns the space-separated names into JSON members, e.g. "CheckIdleState
            // CheckHardwareIdleState" gives those two true and the other ten false; an empty
            // string turns all twelve off.
            string on = string.Join(", ", Checks.Select(c => $@"""{c}"": {(checks.Split(' ').Contains(c) ? "true" : "false")}"));
            // Written after Run.Install, so these are the settings the host reads when Adapter
            // builds it.
            instrument.WriteSetupSettings(Run.Settings(null, $@"{{ ""PreInstallSettings"": {{ {on} }} }}", json));
            return instrument;
        }

        private static IBootStrapperAdapter Adapter(TestInstrument instrument)
        {
            // Building here picks up whatever settings the test wrote before this call.
            instrument.BuildHost();
            return instrument.Get<IBootStrapperAdapter>();
        }

        /// <summary>
        /// Each row turns on the listed checks and gives part of the failure reason the adapter
        /// must return; the idle row turns on two checks together.
        /// </summary>
        [Theory]
        [InlineData("CheckDiskSpace", "/ drive does not have sufficient space")]
        [InlineData("CheckNetworkCommunication", "Unable to reach http://127.0.0.1:8399/CosMx")]
        [InlineData("EnsureServicesRunning", "Identity service is not healthy")]
        [InlineData("CheckIdleState CheckHardwareIdleState", "Hardware service is not idle. Current state: Busy")]
        [InlineData("BatchCompleteness", "1 batch(es) still in progress: Run 2")]
        [InlineData("BackupConfiguration", "Failed to back up configuration")]
        [InlineData("BackupDatabase", "CGS.db' not found")]
        [InlineData("CheckEnvironmentState", "Invalid CosMx service environment 'Test'")]
        [InlineData("CheckDeviceSerialNumber", "Invalid serial number '2413A1234'")]
        [InlineData("CheckLocalConfigDependency", "Distortion correction files are not in place and no archived result can be found.")]
        public void EachCheckFailsPreInstallationWithItsReason(string checks, string reason)
        {
            // A destination under a file, so no folder can be made there.
            using var instrument = Instrument(checks, @"{ ""DiskSpaceSettings"": { ""AlertLowDiskSpacePercent"": 101 },
                ""GeneralSettings"": { ""DefaultSetupUri"": ""http://127.0.0.1:8399/CosMx"" },
                ""PreInstallSettings"": { ""BackupConfigurationDestination"": ""/dev/null/Backup"" } }");
            // The shared settings set the low-disk alert percent to 101, point the network check
            // at a local URL and set the backup destination; rows needing services, state or a
            // database arrange them here, and the rest fail on the instrument as installed.
            switch (checks)
            {
                case "EnsureServicesRunning":
                    // Postgres is started by the check; Identity runs but does not answer.
                    TestInstrument.Tool("sc.exe", $"create {Run.Postgres} binPath= \"sleep 2147483647\"");
                    TestInstrument.Tool("sc.exe", "create TalviTo.SMI.Services.Identity binPath= \"sleep 2147483647\"");
                    TestInstrument.Tool("sc.exe", "start TalviTo.SMI.Services.Identity");
                    break;
                case "CheckIdleState CheckHardwareIdleState":
                    // Application is idle and Hardware Busy, so the hardware idle check fails with
                    // Busy in its reason.
                    instrument.AddService("Application", 5104);
                    instrument.AddService("Hardware", 5103, state: "Busy");
                    break;
                case "BatchCompleteness":
                    // One of three batches is still Running, so only Run 2 appears in the reason.
                    Run.Database(instrument, ("Run 1", "Completed"), ("Run 2", "Running"), ("Run 3", "Aborted"));
                    break;
                case "CheckEnvironmentState":
                    instrument.AddService("Identity", 5101);
                    // Identity answers, but its state file now reports environment Test.
                    instrument.WriteServiceState("Identity", "Idle", "Test");
                    break;
            }

            // Serial 2413A1234 is the value the serial-number row expects to be rejected; the
            // other rows leave that check off.
            var result = Adapter(instrument).PreInstallation("2413A1234", UpgradeMode.Online).GetAwaiter().GetResult();

            Assert.False(result.Result);
            Assert.Contains(reason, result.FailureReason);
            if (checks == "EnsureServicesRunning")
            {
                Assert.True(Run.Running(Run.Postgres), "Postgres was not started");
            }
        }

        [Fact]
        public void DistortionCorrectionIsRestoredFromTheNewestArchive()
        {
            // A folder outside the instrument is listed as a previous install path, so
            // DeletePreviousInstalls must remove it.
            string old = Path.Combine(Path.GetTempPath(), "cosmx-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(old);
            using var instrument = Instrument("CheckLocalConfigDependency DeletePreviousInstalls",
                $@"{{ ""GatherLogsSettings"": {{ ""PreviousInstallPaths"": [ ""{old}"" ] }} }}");
            string archive = Path.Combine(instrument.SmiLocal, "Archive", "DistortionCorrection");
            // Two archives are zipped, older dated two days back and newest one day back;
            // restoring must choose by last write time, so correction.json must read newest.
            foreach (var (name, days) in new[] { ("older", 2), ("newest", 1) })
            {
                Directory.CreateDirectory(Path.Combine(instrument.Root, name));
                File.WriteAllText(Path.Combine(instrument.Root, name, "correction.json"), name);
                Directory.CreateDirectory(archive);
                string zip = Path.Combine(archive, name + ".zip");
                ZipFile.CreateFromDirectory(Path.Combine(instrument.Root, name), zip);
                File.SetLastWriteTimeUtc(zip, DateTime.UtcNow.AddDays(-days));
            }
            string trays = Path.Combine(instrument.Config, "TrayConfigurations");
            Directory.CreateDirectory(trays);
            // The .old tray file must be removed and the .json one kept.
            File.WriteAllText(Path.Combine(trays, "tray1.old"), "{}");
            File.WriteAllText(Path.Combine(trays, "tray2.json"), "{}");

            // Local mode with Run.SN; only the dependency check and previous-install deletion are
            // on.
            var result = Adapter(instrument).PreInstallation(Run.SN, UpgradeMode.Local).GetAwaiter().GetResult();

            Assert.True(result.Result, result.FailureReason);
            Assert.Equal("newest", File.ReadAllText(Path.Combine(instrument.Config, "DistortionCorrection", "correction.json")));
            Assert.Equal(new[] { "tray2.json" }, Directory.GetFiles(trays).Select(Path.GetFileName));
            Assert.False(Directory.Exists(old), "the previous install was not deleted");
        }

        [Fact]
        public void StopCosMxStopsTheServicesInStopOrderAndRemovesTheDriverServices()
        {
            // Only the driver service named here is listed as a hardware driver service.
            using var instrument = Instrument("", @"{ ""SMIServicesSettings"": { ""HardwareDriverServices"": [ ""TalviTo.SMI.Drivers.Stage"" ] } }");
            Run.AddServices(instrument);
            // Telemetry is deleted after Run.AddServices installed it, so the adapter must report
            // it as not installed rather than stop it.
            TestInstrument.Tool("sc.exe", "delete TalviTo.SMI.Services.Telemetry");
            TestInstrument.Tool("sc.exe", "create TalviTo.SMI.Drivers.Stage binPath= \"sleep 2147483647\"");
            TestInstrument.Tool("sc.exe", "start TalviTo.SMI.Drivers.Stage");
            var adapter = Adapter(instrument);
            var events = new List<string>();
            // Records, in order, each message the service adapter raises while toggling services.
            instrument.Get<IWindowsServiceAdapter>().ToggleServicesEvent.EventOccurred += e => events.Add(e.Message);

            var result = adapter.StopCosMx().GetAwaiter().GetResult();

            Assert.True(result.Result, result.FailureReason);
            // The events fix the stop order Application, Hardware, CGS, Identity after the missing
            // Telemetry, with the driver service's removal last.
            Assert.Equal(new[] { "Telemetry service is not installed", "Stopping Application service", "Stopping Hardware service",
                "Stopping CGS service", "Stopping Identity service", "Removing hardware driver service TalviTo.SMI.Drivers.Stage" }, events);
            Assert.All(Run.Services.Where(s => s.Name != "Telemetry"), s => Assert.False(Run.Running("TalviTo.SMI.Services." + s.Name)));
            // Run.Postgres must still be running after the stop.
            Assert.True(Run.Running(Run.Postgres), "Postgres (StopOrder -1) was stopped");
            // After removal, querying the driver service with sc.exe must report 1060.
            Assert.Contains("1060", TestInstrument.Tool("sc.exe", "query TalviTo.SMI.Drivers.Stage"));
        }

        [Fact]
        public void CloseChromeEndsTheBrowserThatAnEarlierRunLeftOpen()
        {
            using var instrument = new TestInstrument();
            instrument.BuildHost();
            // Through a shell that exits at once: not this process's child, as an earlier run's browser is.
            TestInstrument.Tool("sh", "-c \"chrome.exe http://127.0.0.1:5801/ > /dev/null &\"");
            // Waits until the state file chrome/opened has content, that is, until the browser has
            // started.
            Run.WaitUntil(() => Run.State(instrument, "chrome/opened") != "", "the browser to start");
            var chrome = instrument.Get<IChromePathFinderAdapter>();

            // CloseChrome(false) must return true; on failure the adapter's Error text becomes the
            // assert message.
            Assert.True(chrome.CloseChrome(false).GetAwaiter().GetResult(), chrome.Error);
        }

        [Theory]
        [InlineData("uninstall", "", "1.2.0.0")]
        [InlineData("install", "uninstall 1.2.0.0\n", "1.3.0.0")]
        public void AFailingDeployActionEndsApplyUpdatesWithItsOutput(string action, string actions, string version)
        {
            using var instrument = Instrument("");
            string package = Run.Package(instrument, "1.3.0.0");
            Directory.CreateDirectory(Path.Combine(instrument.State, "deploy"));
            // The test expects the marker file fail-uninstall or fail-install to make that deploy
            // action fail, with its output in the reason.
            File.WriteAllText(Path.Combine(instrument.State, "deploy", "fail-" + action), "");

            var result = Adapter(instrument).ApplyUpdates("1.3.0.0", "", UpgradeMode.Local, package).GetAwaiter().GetResult();

            Assert.False(result.Result);
            Assert.Contains($"CosMx {action} failed", result.FailureReason);
            Assert.Equal(actions, Run.State(instrument, "deploy/actions"));
            Assert.Contains(version, Run.Installed(instrument));
        }

        [Fact]
        public void OnlineUpdateWithoutThePackageOnTheServerLeavesTheInstrumentAsItWas()
        {
            using var instrument = Instrument("");
            using var server = Run.Server(instrument, "1.3.0.0", package: false);
            try
            {
                var result = Adapter(instrument).ApplyUpdates("1.3.0.0", "", UpgradeMode.Online).GetAwaiter().GetResult();

                Assert.False(result.Result);
                Assert.Contains("Failed to download http://127.0.0.1:8300/CosMx/1.3.0.0/CosMx-1.3.0.0.zip: 404", result.FailureReason);
                Assert.Contains("1.2.0.0", Run.Installed(instrument));
                Assert.Equal("", Run.State(instrument, "deploy/actions"));
            }
            finally
            {
                // Disposing a Process does not end it, so a server still running is killed here.
                if (!server.HasExited) server.Kill();
            }
        }
    }
}
