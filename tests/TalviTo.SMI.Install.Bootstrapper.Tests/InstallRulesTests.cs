using TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate;
using TalviTo.SMI.Install.Bootstrapper.ServiceAdapters;
using TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.LocalConfigDependencyAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The rules and error paths of the post-installation steps and the service start,
    /// through the BootStrapperAdapter that the host builds.
    /// </summary>
    public class InstallRulesTests
    {
        /// <summary>
        /// An instrument with 1.3.0.0 installed whose post-installation runs only the given steps.
        /// </summary>
        private static TestInstrument Instrument(string machineType, string steps, string json = "{}")
        {
            var instrument = new TestInstrument();
            Run.Install(instrument, "1.3.0.0", machineType);
            // Builds one "Name": true/false entry per step. For example, "UpdateSMIBoardFirmware
            // UpdateNvidiaRTXDrivers" gives those two true and the other four false, and an empty
            // list splits to one empty name, so all six are false.
            string on = string.Join(", ", new[] { "ApplyTrayScanAreaConfigurationFile", "HealthMonitorOptInOutExecute", "AtoMxConnectionSettingsMigrate",
                "CreateCgsDatabaseIndexes", "UpdateSMIBoardFirmware", "UpdateNvidiaRTXDrivers" }.Select(s => $@"""{s}"": {(steps.Split(' ').Contains(s) ? "true" : "false")}"));
            instrument.WriteSetupSettings(Run.Settings(null, $@"{{ ""PostInstallSettings"": {{ {on} }} }}", json));
            return instrument;
        }

        private static IBootStrapperAdapter Adapter(TestInstrument instrument)
        {
            // The host is built here, after the test has written its files and services.
            instrument.BuildHost();
            return instrument.Get<IBootStrapperAdapter>();
        }

        /// <summary>
        /// On Hardware the firmware tool must run. On Simulator it must not, and the firmware
        /// adapter raises a skip event instead. The driver installer runs with the silent switches
        /// in both cases.
        /// </summary>
        [Theory]
        [InlineData("Hardware", true)]
        [InlineData("Simulator", false)]
        public void FirmwareIsUpdatedOnHardwareOnlyAndTheDriverInstallerRunsSilently(string machineType, bool firmware)
        {
            using var instrument = Instrument(machineType, "UpdateSMIBoardFirmware UpdateNvidiaRTXDrivers");
            var adapter = Adapter(instrument);
            var events = new List<string>();
            // Subscribed before PostInstallation runs, so the skip event is caught.
            instrument.Get<IFirmwareUpdateAdapter>().FirmwareUpdateEvent.EventOccurred += e => events.Add(e.Message);

            var result = adapter.PostInstallation(Run.SN, false).GetAwaiter().GetResult();

            // FailureReason is the assertion message, so a failed run shows its reason.
            Assert.True(result.Result, result.FailureReason);
            Assert.Equal(firmware, File.Exists(Path.Combine(instrument.State, "SMIBoardFirmwareUpdate", "calls")));
            Assert.Equal(!firmware, events.Contains("Skipping control board firmware update on a Simulator"));
            Assert.Equal("-s -noeula -noreboot -nofinish", Run.State(instrument, "NVidiaInstaller/calls").Trim());
        }

        [Fact]
        public void StepsThatOnlyReportTheirFailuresLeavePostInstallationPassing()
        {
            using var instrument = Instrument("Hardware", "ApplyTrayScanAreaConfigurationFile AtoMxConnectionSettingsMigrate CreateCgsDatabaseIndexes UpdateSMIBoardFirmware UpdateNvidiaRTXDrivers",
                @"{ ""LocalConfigDependencySettings"": { ""TrayScanAreaConfigurationFile"": ""Missing.json"" } }");
            // Invalid JSON, so the connection-settings migration reports a failure.
            File.WriteAllText(Path.Combine(instrument.Config, "AtoMxSettings.json"), "{ not json");
            foreach (string tool in new[] { "SMIBoardFirmwareUpdate", "NVidiaInstaller" })
            {
                Directory.CreateDirectory(Path.Combine(instrument.State, tool));
                // Exit code 3 for both tools, which their adapters must report as "failed (exit
                // code 3)".
                File.WriteAllText(Path.Combine(instrument.State, tool, "exitcode"), "3");
            }
            instrument.AddService("CGS", 5102);
            // The CGS pid before the run, compared with the pid after it at the end.
            string cgs = Run.Pid(instrument, "TalviTo.SMI.Services.CGS")!;
            var adapter = Adapter(instrument);

            var result = adapter.PostInstallation(Run.SN, false).GetAwaiter().GetResult();

            // Each failing step only records its Error on its adapter, so the overall result must
            // stay true while the five errors are checked below.
            Assert.True(result.Result, result.FailureReason);
            Assert.Contains("Missing.json' not found", instrument.Get<ILocalConfigDependencyAdapter>().Error);
            Assert.Contains("Failed to migrate AtoMx connection settings", instrument.Get<IMigrateAtoMxConnectionAdapter>().Error);
            Assert.Contains("Failed to create the CGS database indexes", instrument.Get<IDatabaseAdapter>().Error);
            Assert.Contains("failed (exit code 3)", instrument.Get<IFirmwareUpdateAdapter>().Error);
            Assert.Contains("failed (exit code 3)", instrument.Get<INVidiaUpdateAdapter>().Error);
            // The CGS service was stopped around the index creation and started again.
            Assert.True(Run.Running("TalviTo.SMI.Services.CGS"));
            Assert.NotEqual(cgs, Run.Pid(instrument, "TalviTo.SMI.Services.CGS"));
        }

        [Fact]
        public void MissingControlScriptFailsPostInstallation()
        {
            using var instrument = Instrument("Hardware", "HealthMonitorOptInOutExecute",
                @"{ ""HealthMonitoringSettings"": { ""SplunkControlScript"": ""/nonexistent/SplunkControl.ps1"", ""SplunkUser"": ""cosmx"" } }");

            // Unlike the steps above, a missing control script fails the whole result, and the
            // reason names the path.
            var result = Adapter(instrument).PostInstallation(Run.SN, true).GetAwaiter().GetResult();

            Assert.False(result.Result);
            Assert.Contains("Splunk control script does not exist. /nonexistent/SplunkControl.ps1", result.FailureReason);
        }

        /// <summary>
        /// The busy state is written before the host is built. StartCosMx must still start Postgres
        /// and every service, and only then fail. For example, with busy = Hardware the reason
        /// reads "Hardware service is not idle. Current state: Busy".
        /// </summary>
        [Theory]
        [InlineData("Hardware")]
        [InlineData("Application")]
        public void StartCosMxStartsEveryServiceThenFailsOnABusyService(string busy)
        {
            using var instrument = Instrument("Hardware", "");
            // start: false adds the services without starting them, so the running checks at the
            // end depend on StartCosMx.
            Run.AddServices(instrument, start: false);
            instrument.WriteServiceState(busy, "Busy");

            var result = Adapter(instrument).StartCosMx().GetAwaiter().GetResult();

            Assert.False(result.Result);
            Assert.Contains($"{busy} service is not idle. Current state: Busy", result.FailureReason);
            Assert.True(Run.Running(Run.Postgres));
            Assert.All(Run.Services, s => Assert.True(Run.Running("TalviTo.SMI.Services." + s.Name), s.Name + " is not running"));
        }
    }
}
