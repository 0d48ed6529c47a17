using Microsoft.Data.Sqlite;
using TalviTo.SMI.Tools.Install.Bootstrapper;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The install phase that MainForm chains after a successful upgrade (telemetry
    /// choice, post-installation, starting the services, the browser, completion) and quiet mode.
    /// </summary>
    public class InstallPhaseTests
    {
        /// <summary>
        /// Turns on every post-install step and prompt, the browser, auto-close and the completion
        /// dialog, and gives the health monitoring user that the opt-in step needs.
        /// </summary>
        private const string EveryPostStep = @"{ ""GeneralSettings"": { ""LaunchBrowser"": true, ""AutoCloseOnSuccess"": true,
              ""FormSettings"": { ""ShowUpgradeCompleteDialog"": true } },
            ""PostInstallSettings"": { ""HealthMonitorOptInOutPrompt"": true, ""HealthMonitorOptInOutExecute"": true, ""UserActionRequiredPrompt"": true,
              ""CreateCgsDatabaseIndexes"": true, ""AtoMxConnectionSettingsMigrate"": true, ""ApplyTrayScanAreaConfigurationFile"": true,
              ""UpdateSMIBoardFirmware"": true, ""UpdateNvidiaRTXDrivers"": true },
            ""HealthMonitoringSettings"": { ""SplunkUser"": ""cosmx"", ""SplunkPwd"": ""secret"" } }";

        /// <summary>
        /// An idle installed instrument (1.2.0.0) with its services running, a 1.3.0.0 package and
        /// the settings given.
        /// </summary>
        private static TestInstrument Instrument(params string[] json)
        {
            var instrument = new TestInstrument();
            Run.Install(instrument);
            instrument.WriteSetupSettings(Run.Settings(Run.Package(instrument, "1.3.0.0"), json));
            Run.AddServices(instrument);
            return instrument;
        }

        /// <summary>
        /// The EULA answer decides the forwarder: OK must leave it "enabled" and Cancel "disabled".
        /// </summary>
        [Theory]
        [InlineData(DialogResult.OK, "enabled")]
        [InlineData(DialogResult.Cancel, "disabled")]
        public void InstallPhaseRunsEveryPostStepThenCloses(DialogResult eula, string forwarder)
        {
            using var instrument = Instrument(EveryPostStep);
            string config = instrument.Config;
            File.WriteAllText(Path.Combine(config, "AtoMxSettings.json"), @"{ ""ServerUrl"": ""https://atomx.example/"", ""ClientId"": ""cosmx"" }");
            // Starts with an empty server URL. After migration the file must carry the URL from
            // AtoMxSettings.json, still say Production, and the old file must be renamed with a
            // .migrated suffix.
            File.WriteAllText(Path.Combine(config, "AtoMxConnectionSettings.json"), @"{ ""ServerUrl"": """", ""Environment"": ""Production"" }");
            // One completed run in the database; the index step must leave exactly two IX_Batches_
            // indexes in it.
            string database = Run.Database(instrument, ("Run 1", "Completed"));
            try
            {
                using var ui = Run.Open(instrument);
                Run.Start(ui);
                // Dialogs are answered in the order the run shows them: EULA, then the user action
                // form, then the completion message.
                ui.AnswerDialog<EulaForm>(eula);
                ui.AnswerDialog<UserActionForm>(DialogResult.OK);
                ui.AnswerDialog<MessageForm>(DialogResult.OK);
                Run.WaitUntil(() => ui.Closed, "the window to close", 90);

                Assert.Equal(forwarder, Run.State(instrument, "splunk/forwarder").Trim());
                Assert.True(File.Exists(Path.Combine(config, "TrayScanAreaConfiguration.json")), "no tray scan area file");
                string connection = File.ReadAllText(Path.Combine(config, "AtoMxConnectionSettings.json"));
                Assert.Contains("https://atomx.example/", connection);
                Assert.Contains("Production", connection);
                Assert.True(File.Exists(Path.Combine(config, "AtoMxSettings.json.migrated")));
                using (var sqlite = new SqliteConnection($"Data Source={database};Pooling=False"))
                {
                    sqlite.Open();
                    using var command = sqlite.CreateCommand();
                    // sqlite_master lists each index by name, so COUNT(*) counts those with the
                    // prefix. ExecuteScalar returns the count as a long, hence 2L.
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name LIKE 'IX_Batches_%'";
                    Assert.Equal(2L, command.ExecuteScalar());
                }
                Assert.True(File.Exists(Path.Combine(instrument.State, "SMIBoardFirmwareUpdate", "calls")), "the firmware tool was not called");
                Assert.Contains("-s -noeula -noreboot -nofinish", Run.State(instrument, "NVidiaInstaller/calls"));
                Assert.All(Run.Services, s => Assert.True(Run.Running("TalviTo.SMI.Services." + s.Name), s.Name + " is not running"));
                // Flushing and closing the logger first makes every line written during the run
                // reach the file before it is read.
                Serilog.Log.CloseAndFlush();
                string log = instrument.ReadLog();
                int phase = log.IndexOf("PostInstallStartServices start");
                // Each start line is searched for only after the PostInstallStartServices marker,
                // so starts from the earlier setup do not count. A missing line gives -1 and fails
                // the check.
                var starts = new[] { "Postgres", "Identity", "CGS", "Hardware", "Application", "Telemetry" }.Select(s => log.IndexOf($"Starting {s} service", phase)).ToList();
                // Positions must be ascending. For example, Postgres at 120 and Identity at 340
                // passes, while Identity found before Postgres fails.
                Assert.True(phase > 0 && starts.All(i => i > 0) && starts.SequenceEqual(starts.OrderBy(i => i)), "the services did not start in StartOrder");
                Assert.Equal("http://127.0.0.1:5801/", Run.State(instrument, "chrome/opened").Trim());
            }
            finally
            {
                // Ends the browsers the run opened even when an assertion above has failed.
                Run.EndBrowsers();
            }
        }

        [Fact]
        public void QuietModeUpgradesWithoutADialogAndCloses()
        {
            // The second settings string adds Quiet on top of every post step.
            using var instrument = Instrument(EveryPostStep, @"{ ""Quiet"": true }");
            try
            {
                using var ui = Run.Open(instrument);
                // The run starts by itself; a dialog would keep the window open.
                Run.WaitUntil(() => ui.Closed, "the window to close", 90);

                Assert.Contains("1.3.0.0", Run.Installed(instrument));
                // No EULA dialog is shown in quiet mode, and the forwarder ends disabled, as with
                // Cancel above.
                Assert.Equal("disabled", Run.State(instrument, "splunk/forwarder").Trim());
                Assert.Equal("http://127.0.0.1:5801/", Run.State(instrument, "chrome/opened").Trim());
                // The run waits for the package check that the window started.
                Serilog.Log.CloseAndFlush();
                string log = instrument.ReadLog();
                // Binds the position of the check message, which must exist and come first. For
                // example, check at 500 and start at 800 passes; a missing start message gives -1
                // and fails.
                Assert.True(log.IndexOf("Upgrade compatibility check passed") is int check and >= 0 && check < log.IndexOf("User started upgrade"), "the upgrade started before the check ended");
            }
            finally
            {
                Run.EndBrowsers();
            }
        }

        [Fact]
        public void FailingOptInScriptFailsPostInstallAndGivesTheControlsBack()
        {
            // No forwarder user: the control script exits with 1.
            using var instrument = Instrument(@"{ ""PostInstallSettings"": { ""HealthMonitorOptInOutPrompt"": true, ""HealthMonitorOptInOutExecute"": true } }");

            using var ui = Run.Open(instrument);
            Run.Start(ui);
            ui.AnswerDialog<EulaForm>(DialogResult.OK);
            Run.WaitForEnd(ui);

            // One character per step row. Rows 0 to 3 are P, row 4, whose error label is read
            // next, is F, and rows 5 and 6 stay '.'.
            Assert.Equal("PPPPF..", Run.Pictures(ui));
            Assert.Contains("No forwarder user is configured", ui.Text("labelProgressError4"));
            Assert.True(ui.Do(() => ui.Control<Button>("buttonBrowse").Enabled && ui.Control<RadioButton>("radioButtonLocalMode").Enabled));
            // The failing script left no forwarder state, neither enabled nor disabled.
            Assert.Equal("", Run.State(instrument, "splunk/forwarder"));
        }
    }
}
