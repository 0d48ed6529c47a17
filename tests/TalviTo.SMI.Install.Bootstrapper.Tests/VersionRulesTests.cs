using System.IO.Compression;
using System.Text;
using TalviTo.SMI.Common.NetworkManagement;
using TalviTo.SMI.Common.ServiceAdapters.OnlineInstall;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// The rules the version check rests on, from the host as Program builds it.
    /// </summary>
    public class VersionRulesTests
    {
        /// <summary>
        /// BuildHost runs before the service is resolved, and each test calls this once on a fresh
        /// instrument.
        /// </summary>
        private static T Get<T>(TestInstrument instrument) where T : notnull
        {
            instrument.BuildHost();
            return instrument.Get<T>();
        }

        [Theory]
        [InlineData("1.3.0.0", "1.2.0.0", UpdateType.Online, true)]
        [InlineData("1.10.0.0", "1.9.0.0", UpdateType.Local, true)]
        [InlineData("1.3.0.0", "0.0.0.0", UpdateType.Manufacturing, true)]
        [InlineData("1.2.0.0", "1.2.0.0", UpdateType.Online, false)]
        [InlineData("1.1.0.0", "1.2.0.0", UpdateType.Local, false)]
        [InlineData("1.2.0.0", "1.3.0.0", UpdateType.Manufacturing, false)]
        [InlineData("N/A", "1.2.0.0", UpdateType.Online, false)]
        public void UpgradeNeedsANewerTarget(string target, string current, UpdateType type, bool supported)
        {
            using var instrument = new TestInstrument();
            var info = Get<ISystemInformation>(instrument);

            Assert.Equal(supported, info.IsUpgradeSupported(target, current, type));
            // The check short-circuits: Error is only inspected on rejection, and it must then
            // name both versions.
            Assert.True(supported || (info.Error.Contains(target) && info.Error.Contains(current)), info.Error);
        }

        [Theory]
        [InlineData(true, "", "1.0.0.0", true)]
        [InlineData(true, "", "0.0.0.0", true)]
        [InlineData(false, "1.1.0.0,1.2.0.0", "1.2.0.0", true)]
        [InlineData(false, "1.1.0.0", "1.2.0.0", false)]
        [InlineData(false, "1.2.0.0", "0.0.0.0", false)]
        public void BootstrapperSupportsListedVersions(bool supportAll, string list, string current, bool supported)
        {
            using var instrument = new TestInstrument();
            var info = Get<ISystemInformation>(instrument);

            // RemoveEmptyEntries turns "" into an empty list rather than a list holding one empty
            // string.
            Assert.Equal(supported, info.IsBootstrapperSupported(list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(), current, supportAll));
            Assert.True(supported || info.Error.Contains(current), info.Error);
        }

        /// <summary>
        /// Writes a .zip holding the given entries (name, text; UTF-8 with a BOM, as Windows
        /// editors write).
        /// </summary>
        private static void Zip(string file, params (string Name, string Text)[] entries)
        {
            // Entries are staged in a sibling folder named file + ".d" and then zipped, so a name
            // such as "CosMx/VersionSettings.json" keeps its subfolder inside the archive.
            string folder = file + ".d";
            foreach (var (name, text) in entries)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name))!);
                File.WriteAllText(Path.Combine(folder, name), text, new UTF8Encoding(true));
            }
            ZipFile.CreateFromDirectory(folder, file);
        }

        [Theory]
        [InlineData("sample", "1.3.0.0")]
        [InlineData("windows", "1.4.0.0")]
        [InlineData("missing", null)]
        [InlineData("text", null)]
        [InlineData("nested", null)]
        [InlineData("badversion", null)]
        public void PackageVersionComesFromItsRootVersionSettings(string kind, string? version)
        {
            using var instrument = new TestInstrument();
            string file = Path.Combine(instrument.Root, "package.zip");
            switch (kind)
            {
                case "sample": VersionCheckTests.Package("1.3.0.0", file); break;
                // written on Windows: a BOM, other letter case, spaces
                case "windows": Zip(file, ("scripts/Invoke-GeminiDeploy.ps1", ""), ("versionsettings.json", "{ \"version\": \" 1.4.0.0 \" }")); break;
                case "text": File.WriteAllText(file, "not a package"); break;
                case "nested": Zip(file, ("CosMx/VersionSettings.json", "{\"Version\":\"1.3.0.0\"}")); break;
                case "badversion": Zip(file, ("VersionSettings.json", "{\"Version\":\"latest\"}")); break;
            }
            var adapter = Get<IInstallPackageAdapter>(instrument);

            Assert.Equal(version, adapter.GetPackageVersion(file));
            // Every rejected case, including a file that is not a zip, must produce the same
            // leading message.
            Assert.True(version != null || adapter.Error.StartsWith("The selected file is not a valid update package."), adapter.Error);
        }

        [Fact]
        public void DownloadsPathMustExist()
        {
            using var instrument = new TestInstrument();
            var adapter = Get<IInstallPackageAdapter>(instrument);
            Assert.Equal(instrument.State, adapter.GetDownloadsPath());

            // Deleting the state folder recursively makes the path invalid, and the error must
            // then quote it.
            Directory.Delete(instrument.State, true);
            Assert.Null(adapter.GetDownloadsPath());
            Assert.Contains(instrument.State, adapter.Error);
        }

        [Fact]
        public void UrlCheckReportsEachUnreachableUrl()
        {
            // The third URL targets port 9 on loopback and is expected to fail with
            // ConnectionFailure.
            using var server = new SetupServer("1.3.0.0", null);
            string setup = $"http://127.0.0.1:{server.Port}/CosMx";
            // In this interpolated verbatim string, doubled braces become literal ones, so the
            // JSON keeps {0}. The adapter fills {0} with the version passed to CheckUrlsAsync.
            using var instrument = new TestInstrument($@"{{ ""NetworkManagementSettings"": {{ ""UpdateUrls"": [
                ""{setup}/latest.json"", ""{setup}/{{0}}/CosMx-{{0}}.zip"", ""http://127.0.0.1:9/CosMx/{{0}}"" ] }} }}");

            var response = Get<INetworkServiceAdapter>(instrument).CheckUrlsAsync("1.3.0.0").GetAwaiter().GetResult();

            Assert.False(response.Result);
            Assert.Equal("2 of 3 online update URLs are unreachable.", response.Error);
            // Results keep the configured URL order. A reachable URL has an empty ErrorCategory,
            // and each of the other two reports its own cause.
            Assert.Equal(new[] { $"{setup}/latest.json|True|", $"{setup}/1.3.0.0/CosMx-1.3.0.0.zip|False|NotFound (404)", "http://127.0.0.1:9/CosMx/1.3.0.0|False|ConnectionFailure" },
                response.UrlCheckResults.Select(r => $"{r.Url}|{r.IsReachable}|{r.ErrorCategory}"));
        }

        /// <summary>
        /// In the first case the expected error is "", and Contains("") always holds, so that error
        /// check is empty.
        /// </summary>
        [Theory]
        [InlineData("{\"Version\":\"1.3.0.0\"}", "1.3.0.0", "")]
        [InlineData("{\"Version\":\"next\"}", "", "names no valid Version")]
        [InlineData(null, "", "404")]
        public void NextVersionComesFromTheSetupServer(string? latest, string version, string error)
        {
            using var server = new SetupServer("1.3.0.0", null);
            // The test rewrites or deletes the latest.json the server serves from its Root, before
            // the instrument reads it through SetupUri.
            string file = Path.Combine(server.Root, "CosMx", "latest.json");
            if (latest == null)
            {
                File.Delete(file);
            }
            else
            {
                File.WriteAllText(file, latest);
            }
            using var instrument = new TestInstrument($@"{{ ""InstallOnlineSettings"": {{ ""SetupUri"": ""http://127.0.0.1:{server.Port}/CosMx/"" }} }}");
            var adapter = Get<IInstallOnlineAdapter>(instrument);

            Assert.Equal(version, adapter.GetNextVersion().GetAwaiter().GetResult());
            Assert.Contains(error, adapter.Error);
        }
    }
}
