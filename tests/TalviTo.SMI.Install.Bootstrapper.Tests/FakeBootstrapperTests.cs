/*
 * Drives the simulated bootstrapper through MainForm. Each test writes settings that turn on the
 * fake adapter plus its own flags, builds the host and opens the window. It then waits on controls
 * from the test side. A step row's state is read by comparing its PictureBox image with the form's
 * private mark bitmaps. One run passes all seven rows, one fails the first row and pauses the
 * rest, and one starts disconnected and must land in local mode.
 */
using System.Drawing;
using TalviTo.SMI.Tools.Install.Bootstrapper;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The simulated bootstrapper that GeneralSettings.UseFakeBootstrapperAdapter
    /// registers, driven through the main window as the host builds it.
    /// </summary>
    public class FakeBootstrapperTests
    {
        private static TestInstrument Instrument(string flags)
        {
            var instrument = new TestInstrument($@"{{ ""GeneralSettings"": {{ ""UseFakeBootstrapperAdapter"": true, ""FakeDelayMilliseconds"": 10,
                ""FakeLatestVersion"": ""9.0.0.0"", ""BackgroundWorkerTimeoutSeconds"": 0, ""ShowEvents"": true, ""UpdateType"": """" {flags} }},
                ""NetworkManagementSettings"": {{ ""UpdateUrls"": [] }} }}");
            File.WriteAllText(Path.Combine(instrument.Config, "InstrumentSettings.json"), @"{ ""InstrumentSN"": ""2401A1234"", ""MachineType"": ""Simulator"", ""AtomxEnvironment"": ""Production"" }");
            File.WriteAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json"), @"{ ""Version"": ""1.2.0.0"" }");
            instrument.BuildHost();
            return instrument;
        }

        /// <summary>
        /// Compares references, not pixels: a row shows a mark only when its PictureBox holds the
        /// very Bitmap stored in the form field of that name, e.g. row 0 and "_failMark".
        /// </summary>
        private static bool Shows(Ui ui, int row, string mark) => ui.Control<PictureBox>("pictureBox" + row).Image == Ui.Field<Bitmap>(ui.Form, mark);

        private static void StartWhenChecked(Ui ui)
        {
            ui.WaitFor(() => ui.Control<Button>("buttonStartInstall").Enabled, "the check to enable Start");
            Assert.Equal("9.0.0.0", ui.Text("labelVersionLatestValue"));
            ui.Do(() => ui.Control<Button>("buttonStartInstall").PerformClick());
        }

        [Fact]
        public void SimulatedUpgradeRunsEveryStepToPassAndCompletes()
        {
            using var instrument = Instrument("");
            using var ui = new Ui(() => instrument.Get<MainForm>());
            StartWhenChecked(ui);

            ui.WaitFor(() => Enumerable.Range(0, 7).All(row => Shows(ui, row, "_passMark")), "every step to pass");
            ui.AnswerDialog<MessageForm>(DialogResult.OK);
            // The condition never holds, so this relies on the wait ending when the window closes;
            // the next line then requires that it did.
            ui.WaitFor(() => false, "the window to close after the completion dialog");
            Assert.True(ui.Closed);
            Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json")).Split('"')[3]);
        }

        [Fact]
        public void SimulatedPreInstallationFailureStopsTheUpgrade()
        {
            using var instrument = Instrument(@", ""UseFakeFailPreInstallation"": true, ""AutoCloseOnSuccess"": false");
            using var ui = new Ui(() => instrument.Get<MainForm>());
            StartWhenChecked(ui);

            ui.WaitFor(() => Shows(ui, 0, "_failMark"), "PreInstall to fail");
            Assert.Contains("Simulated failure", ui.Text("labelProgressError0"));
            ui.WaitFor(() => ui.Control<Button>("buttonStartInstall").Enabled, "the controls to come back");
            Assert.All(Enumerable.Range(1, 6), row => Assert.True(ui.Do(() => Shows(ui, row, "_pauseMark"))));
        }

        [Fact]
        public void SimulatedNetworkDisconnectionSwitchesToLocalMode()
        {
            using var instrument = Instrument(@", ""FakeNetworkDisconnected"": true");
            using var ui = new Ui(() => instrument.Get<MainForm>());

            // There is no Start click here: the disconnected flag alone must switch to local mode
            // and keep cloud mode and Start disabled.
            ui.WaitFor(() => ui.Control<RadioButton>("radioButtonLocalMode").Checked, "local mode");
            Assert.False(ui.Do(() => ui.Control<RadioButton>("radioButtonCloudMode").Enabled));
            Assert.False(ui.Do(() => ui.Control<Button>("buttonStartInstall").Enabled));
        }
    }
}
