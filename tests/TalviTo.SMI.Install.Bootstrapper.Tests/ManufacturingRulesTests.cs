/*
 * Drives single factory setup steps of IManufacturingAdapter directly, without the window:
 * firewall rules, the instrument and Dash settings files, the computer name with the reboot, and
 * the prerequisite installers. Each test gets its adapter from Adapter, which builds the host and
 * gathers every event the adapter raises. The test then checks the step's return value, the files
 * it leaves in the instrument's state, config and home folders, and the logged events. Firewall
 * settings reach the host as JSON text built by Rule and Rules.
 */
using System.IO.Compression;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ManufacturingAdapter;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The rules of the factory setup's steps, through the ManufacturingAdapter the host
    /// builds.
    /// </summary>
    public class ManufacturingRulesTests
    {
        /// <summary>
        /// Builds the host and resolves the adapter from it. It also subscribes a fresh list to
        /// BootstrapperEvent, so each call starts with its own empty event list. The firewall test
        /// calls it a second time after WriteSetupSettings, so that run uses a newly built host and
        /// a new list.
        /// </summary>
        private static (IManufacturingAdapter Adapter, List<DoWorkState> Events) Adapter(TestInstrument instrument)
        {
            instrument.BuildHost();
            var adapter = instrument.Get<IManufacturingAdapter>();
            var events = new List<DoWorkState>();
            // The handler locks the list because events may be raised off the test thread while
            // the test reads the same list.
            adapter.BootstrapperEvent.EventOccurred += e => { lock (events) events.Add(e); };
            return (adapter, events);
        }

        /// <summary>
        /// Gives one JSON member, "key": { ... }, whose Application is /opt/ plus the key. For
        /// example, Rule("A", "N", "add", "x", 1) yields "A": { "Application": "/opt/A", "Name":
        /// "N", "Action": "add", "Args": "x", "Order": 1, "Ignore": false }. Values go in
        /// unescaped, so they must not hold quotes or backslashes.
        /// </summary>
        private static string Rule(string key, string name, string action, string args, int order, bool ignore = false) =>
            $"\"{key}\": {{ \"Application\": \"/opt/{key}\", \"Name\": \"{name}\", \"Action\": \"{action}\", \"Args\": \"{args}\", \"Order\": {order}, \"Ignore\": {(ignore ? "true" : "false")} }}";

        /// <summary>
        /// Joins the members with ", " inside
        /// ManufacturingSettings.FirewallRulesSettings.FirewallRules; the doubled braces give
        /// literal braces in the interpolated string.
        /// </summary>
        private static string Rules(params string[] rules) =>
            $"{{ \"ManufacturingSettings\": {{ \"FirewallRulesSettings\": {{ \"FirewallRules\": {{ {string.Join(", ", rules)} }} }} }} }}";

        [Fact]
        public void FirewallRulesRunInOrderSkipIgnoredOnesAndTolerateDeletingAnUnknownRule()
        {
            const string allow = "dir=in action=allow enable=yes profile=any";
            // The shipped rules (appsettings) reordered: the delete of a rule that does not exist last.
            using var instrument = FactoryPc.Create(Rules(
                Rule("DeleteOldInbound", "CosMx Application (old)", "delete", "", 4),
                Rule("ApplicationInbound", "CosMx Application", "add", allow, 3),
                Rule("HardwareInbound", "CosMx Hardware", "add", allow, 1),
                Rule("Ignored", "CosMx Ignored", "add", allow, 0, ignore: true)));
            var (adapter, events) = Adapter(instrument);

            // The adapter's Error is the assertion message, so a failing run shows the step's own
            // reason.
            Assert.True(adapter.SetupFirewallRules(), adapter.Error);

            // The firewall state file holds one line per added rule; blank lines are dropped
            // before counting.
            var rules = FactoryPc.State(instrument, "firewall/rules").Split('\n').Where(l => l.Length > 0).ToList();
            // Of the four rules only the two "add" rules that are not ignored leave a line; the
            // delete and the ignored rule add nothing.
            Assert.Equal(2, rules.Count);
            // Rules run by ascending Order, so Hardware (1) comes before Application (3) even
            // though it is listed later. A line is name=, then program=, then the Args with each
            // space turned into a tab.
            Assert.Equal("name=CosMx Hardware\tprogram=/opt/HardwareInbound\t" + allow.Replace(' ', '\t'), rules[0]);
            Assert.StartsWith("name=CosMx Application\t", rules[1]);
            // The ignored rule is reported as a warning naming its Application path, not its name.
            Assert.Contains(events, e => e.LogEventType == LogEventType.Warning && e.Message == "Ignoring firewall rule '/opt/Ignored'");
            // The delete of a rule that does not exist (Order 4, last) must not log an error.
            Assert.DoesNotContain(events, e => e.LogEventType == LogEventType.Error);

            // Any other refusal of netsh is an error of the step.
            instrument.WriteSetupSettings(Rules(Rule("HardwareInbound", "CosMx Broken", "add", "dir=in", 5)));
            (adapter, events) = Adapter(instrument);

            // A rule with only "dir=in" is refused, and the whole step returns false.
            Assert.False(adapter.SetupFirewallRules());
            // The refusal text is passed on inside the error event.
            Assert.Contains(events, e => e.LogEventType == LogEventType.Error && e.Message.Contains("One or more essential parameters were not entered."));
            Assert.DoesNotContain("CosMx Broken", FactoryPc.State(instrument, "firewall/rules"));
        }

        [Fact]
        public void DashFileGetsTheSerialAndIsMarkedNotProductionKeepingItsOtherValues()
        {
            using var instrument = FactoryPc.Create();
            string templates = Path.Combine(instrument.SmiHome, "Templates");
            string config = instrument.Config;
            Directory.CreateDirectory(templates);
            // The template holds a comment and a trailing comma; the step must still read it.
            File.WriteAllText(Path.Combine(templates, "DashInstrumentSettings_local.json"),
                "{ // template\n \"InstrumentSN\": \"\", \"ProductionMachine\": true, \"DashboardUrl\": \"https://template/\", }");
            File.WriteAllText(Path.Combine(templates, "TrayLayout.json"), "{\"Trays\": 2}");
            // An existing settings file with another serial: the step replaces InstrumentSN but
            // must keep MachineType.
            File.WriteAllText(Path.Combine(config, "InstrumentSettings.json"), "{\"InstrumentSN\": \"2301A0001\", \"MachineType\": \"Hardware\"}");
            var (adapter, events) = Adapter(instrument);

            // First factory setup: the templates are copied and the Dash file gets the serial.
            Assert.True(adapter.SetupInstrumentConfigurationFile(FactoryPc.SN));
            var instrumentSettings = FactoryPc.Json(Path.Combine(config, "InstrumentSettings.json"));
            Assert.Equal(FactoryPc.SN, instrumentSettings.GetProperty("InstrumentSN").GetString());
            Assert.Equal("Hardware", instrumentSettings.GetProperty("MachineType").GetString());
            // Other templates are copied byte for byte.
            Assert.Equal("{\"Trays\": 2}", File.ReadAllText(Path.Combine(config, "TrayLayout.json")));
            // The Dash file, made from the template, gets the serial and ProductionMachine false,
            // and it keeps DashboardUrl.
            var dash = FactoryPc.Json(Path.Combine(config, "DashInstrumentSettings_local.json"));
            Assert.Equal(FactoryPc.SN, dash.GetProperty("InstrumentSN").GetString());
            Assert.False(dash.GetProperty("ProductionMachine").GetBoolean());
            Assert.Equal("https://template/", dash.GetProperty("DashboardUrl").GetString());

            // Again with another serial: the local Dash file is kept, only its two keys change.
            File.WriteAllText(Path.Combine(config, "DashInstrumentSettings_local.json"),
                "{\"InstrumentSN\": \"x\", \"ProductionMachine\": true, \"DashboardUrl\": \"https://local/\"}");
            // With a local Dash file present, that file is edited in place rather than replaced by
            // the template, so its own DashboardUrl survives.
            Assert.True(adapter.SetupDashFiles("2402B0002"));
            dash = FactoryPc.Json(Path.Combine(config, "DashInstrumentSettings_local.json"));
            Assert.Equal("2402B0002", dash.GetProperty("InstrumentSN").GetString());
            Assert.False(dash.GetProperty("ProductionMachine").GetBoolean());
            Assert.Equal("https://local/", dash.GetProperty("DashboardUrl").GetString());

            // No Dash file and no template: the step fails with the reason.
            File.Delete(Path.Combine(config, "DashInstrumentSettings_local.json"));
            File.Delete(Path.Combine(templates, "DashInstrumentSettings_local.json"));
            // With neither the local file nor the template, the step returns false.
            Assert.False(adapter.SetupDashFiles(FactoryPc.SN));
            Assert.Contains(events, e => e.LogEventType == LogEventType.Error && e.Message.StartsWith("Settings file not found"));
        }

        [Fact]
        public void ComputerNameComesFromTheSerialAndTheRebootFollowsOnlyARename()
        {
            using var instrument = FactoryPc.Create();
            var (adapter, events) = Adapter(instrument);

            // The name is "CosMx-" plus the serial's last four characters: "2401A1234" gives
            // "CosMx-1234".
            Assert.Equal("CosMx-1234", adapter.SetComputerNameFromSerial(FactoryPc.SN));
            Assert.Equal("CosMx-1234", FactoryPc.State(instrument, "kernel32/computername").Trim());
            // The name type passed with the rename must be 5.
            Assert.Equal("5", FactoryPc.State(instrument, "kernel32/computername_type").Trim());
            adapter.Reboot().GetAwaiter().GetResult();
            // The reboot request is polled for rather than read at once.
            FactoryPc.WaitUntil(() => FactoryPc.State(instrument, "shutdown/requests").Contains("restart 3"), "the reboot request");

            // A serial that gives no name renames nothing, so no reboot follows.
            File.Delete(Path.Combine(instrument.State, "shutdown", "requests"));
            // "123" is shorter than four characters, so no name is made and the method returns
            // null.
            Assert.Null(adapter.SetComputerNameFromSerial("123"));
            Assert.Equal("Serial number must be at least 4 characters long.", adapter.Error);
            // ComputerNameChange stays false, and Reboot checks that flag before asking for a
            // restart.
            Assert.False(adapter.ComputerNameChange);
            adapter.Reboot().GetAwaiter().GetResult();
            Assert.Contains(events, e => e.Message == "Reboot is not required since computer name did not change");
            // The requests file was deleted above, so its absence shows that this Reboot asked for
            // nothing.
            Assert.False(File.Exists(Path.Combine(instrument.State, "shutdown", "requests")));
        }

        [Fact]
        public void PrerequisitesAreInstalledByTheirScriptsOnceAndSkippedWhenInstalled()
        {
            using var instrument = FactoryPc.Create();
            // Unpacking a package into the home folder provides the prerequisite scripts the
            // install methods run.
            ZipFile.ExtractToDirectory(FactoryPc.Package(instrument), instrument.SmiHome);
            var (adapter, events) = Adapter(instrument);

            Assert.True(adapter.InstallPostgres().GetAwaiter().GetResult(), adapter.Error);
            Assert.True(adapter.InstallSplunk().GetAwaiter().GetResult(), adapter.Error);
            // Each script leaves its service set to start automatically.
            Assert.Equal("auto", FactoryPc.State(instrument, "scm/postgresql-x64-14/start").Trim());
            Assert.Equal("auto", FactoryPc.State(instrument, "scm/SplunkForwarder/start").Trim());
            // Script output is logged with the script's file name as a prefix.
            Assert.Contains(events, e => e.Message.StartsWith("PostgreSQLControl.ps1: Installing PostgreSQL from " + instrument.SmiHome));

            // Run again, the scripts would fail (the services exist): they are not run.
            events.Clear();
            // On the second run the services already exist, so each install method must still
            // return true.
            Assert.True(adapter.InstallPostgres().GetAwaiter().GetResult(), adapter.Error);
            Assert.True(adapter.InstallSplunk().GetAwaiter().GetResult(), adapter.Error);
            Assert.Contains(events, e => e.LogEventType == LogEventType.Warning && e.Message == "Postgres already installed");
            Assert.Contains(events, e => e.LogEventType == LogEventType.Warning && e.Message == "Splunk already installed");
            // No "Executing " message shows that no script was started the second time.
            Assert.DoesNotContain(events, e => e.Message.StartsWith("Executing "));
        }
    }
}
