/*
 * Checks the rules the bootstrapper's start depends on. These are the YYMMHNNNN serial pattern,
 * the layering of settings in the built host, and the parsing of command-line switches. They also
 * cover reading and writing the instrument, version and local access settings files and their
 * fallbacks. Each test makes its own TestInstrument, and the objects under test read from its
 * folders.
 */
using TalviTo.SMI.Common.LocalAccessManagement;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Install.Bootstrapper.Models;
using TalviTo.SMI.Install.Bootstrapper.ServiceAdapters;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The rules the start rests on.
    /// </summary>
    public class StartupRulesTests
    {
        /// <summary>
        /// Valid serials have a two-digit year, a month from 01 to 12, one upper-case letter and
        /// exactly four digits, with nothing around them.
        /// </summary>
        [Theory]
        [InlineData("2401A1234", true)]
        [InlineData("2412Z0000", true)]
        [InlineData("2400A1234", false)] // month 00
        [InlineData("2413A1234", false)] // month 13
        [InlineData("2401a1234", false)] // lower-case letter
        [InlineData("240101234", false)] // no letter
        [InlineData("2401A123", false)]  // 3 digits
        [InlineData("2401A12345", false)] // 5 digits
        [InlineData(" 2401A1234", false)]
        public void SerialNumberFollowsYYMMHNNNN(string serialNumber, bool valid)
        {
            var adapter = new ChangeSerialNumberAdapter();
            Assert.Equal(valid, adapter.IsMatch(serialNumber));
            // Error is set exactly when the match fails.
            Assert.Equal(valid, string.IsNullOrEmpty(adapter.Error));
        }

        [Fact]
        public void LaterSettingsLayersOverrideEarlierOnes()
        {
            // Settings given to the instrument form the last layer, so they win over the defaults
            // beneath.
            using var instrument = new TestInstrument(@"{ ""InstrumentSN"": ""2401A1234"", ""MachineType"": ""Simulator"", ""GeneralSettings"": { ""ShowEvents"": false } }");
            instrument.BuildHost();
            RootSettings root = instrument.Get<RootSettings>();
            Assert.Equal("2401A1234", root.InstrumentSN);
            Assert.Equal(MachineType.Simulator, root.MachineType);
            // A key absent from every layer keeps the enum default None.
            Assert.Equal(AtoMxEnvironment.None, root.AtoMxEnvironment);
            GeneralSettings general = instrument.Get<Microsoft.Extensions.Options.IOptions<GeneralSettings>>().Value;
            Assert.False(general.ShowEvents);
            // The title still comes from a lower layer, because the given JSON does not touch
            // Instructions.
            Assert.Equal("CosMx Setup", general.Instructions[nameof(InstructionType.BootstrapperTitle)].Text);
        }

        [Fact]
        public async Task CommandLineIsParsedIntoItsSwitches()
        {
            using var instrument = new TestInstrument();
            instrument.BuildHost();
            CmdLine cmdLine = await instrument.Get<ICmdLineAdapter>().Parse(new[] { "--Method", "Manufacturing", "--Quiet", "true", "--LocalUpdatePath", "/tmp/p.zip" });
            Assert.Equal(BootstrapperMethodTypes.Manufacturing, cmdLine.BootstrapperMethodType);
            Assert.True(cmdLine.Quiet);
            Assert.Equal("/tmp/p.zip", cmdLine.LocalUpdatePath);

            CmdLine none = await instrument.Get<ICmdLineAdapter>().Parse(new[] { "--Method", "Unknown" });
            // An unknown method name is parsed as None rather than rejected.
            Assert.Equal(BootstrapperMethodTypes.None, none.BootstrapperMethodType);
        }

        [Fact]
        public void InstrumentSettingsAreReadWrittenAndBrokenFilesReported()
        {
            using var instrument = new TestInstrument();
            var management = new InstrumentSettingsManagement();
            // A missing file reads as settings with an empty serial, not as null.
            InstrumentSettings? missing = management.Read();
            Assert.NotNull(missing);
            Assert.Equal("", missing!.InstrumentSN);

            Assert.True(management.Write(new InstrumentSettings { InstrumentSN = "2401A1234", MachineType = "Hardware", AtomxEnvironment = "Dev" }));
            InstrumentSettings read = management.Read()!;
            Assert.Equal(("2401A1234", "Hardware", "Dev"), (read.InstrumentSN, read.MachineType, read.AtomxEnvironment));

            File.WriteAllText(Path.Combine(instrument.Config, "InstrumentSettings.json"), "{ broken");
            // A file that cannot be parsed reads as null and sets Error, so callers can tell it
            // apart from a missing file.
            Assert.Null(management.Read());
            Assert.False(string.IsNullOrEmpty(management.Error));
        }

        [Fact]
        public void VersionAndLocalAccessSettingsHaveSafeDefaults()
        {
            using var instrument = new TestInstrument();
            // With no version file the version reads as 0.0.0.0.
            Assert.Equal("0.0.0.0", new VersionSettingsManagement().Read()!.Version);
            File.WriteAllText(Path.Combine(instrument.SmiHome, "VersionSettings.json"), @"{ ""Version"": ""1.4.2.0"" }");
            Assert.Equal("1.4.2.0", new VersionSettingsManagement().Read()!.Version);

            File.WriteAllText(Path.Combine(instrument.Config, "LocalAccessSettings.json"), "not json");
            var localAccess = new LocalAccessManagement();
            // Unreadable local access settings fall back to defaults with local mode off, and set
            // Error.
            LocalAccessSettings settings = localAccess.Read();
            Assert.False(settings.EnableLocalMode);
            Assert.False(string.IsNullOrEmpty(localAccess.Error));
        }
    }
}
