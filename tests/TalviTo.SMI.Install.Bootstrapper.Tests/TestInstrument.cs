/*
 * Gives each test a fresh instrument in a temporary folder and runs the bootstrapper's own Program
 * code against it. The constructor creates the smi_home, smi_local/Config, state and logs folders,
 * points environment variables and PATH at them and at the repository's tools, and writes
 * setupsettings.json. Tests then add settings files and services, call BuildHost, and reach
 * services through Get and Program methods through RunProgram. Environment, Program's static
 * configuration and the Serilog logger are process-wide, so tests run one at a time.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using TalviTo.SMI.Tools.Install.Bootstrapper;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// A throw-away instrument for one test: smi_home, smi_local and the stand-ins' state in a
    /// temporary folder, this machine's setupsettings.json (from the repo's template, with the
    /// test's own values merged in) and the program's host built by Program itself.
    /// </summary>
    public sealed class TestInstrument : IDisposable
    {
        /// <summary>
        /// Found once per process by walking up from the test binaries to the folder holding the
        /// solution file.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();

        public string Root { get; }
        public string SmiHome => Path.Combine(Root, "smi_home");
        public string SmiLocal => Path.Combine(Root, "smi_local");
        public string Config => Path.Combine(SmiLocal, "Config");
        public string State => Path.Combine(Root, "state");
        public string Logs => Path.Combine(Root, "logs");
        public IHost? Host { get; private set; }

        /// <summary>
        /// Program is found by its full name in the assembly holding MainForm; all its methods and
        /// fields are reached by reflection through this type.
        /// </summary>
        private static readonly Type ProgramType = typeof(MainForm).Assembly.GetType("TalviTo.SMI.Tools.Install.Bootstrapper.Program")!;

        public TestInstrument(string? settings = null)
        {
            // A new GUID in N format, 32 hex digits without dashes, names each instance's folder,
            // so no two tests share files.
            Root = Path.Combine(Path.GetTempPath(), "cosmx-tests", Guid.NewGuid().ToString("N"));
            // Creating Config also creates SmiLocal, its parent.
            foreach (var folder in new[] { SmiHome, Config, State, Logs })
            {
                Directory.CreateDirectory(folder);
            }
            // Program reads config/setupsettings.json, the adapters Config/...: one folder on
            // Windows, so one folder here too.
            Tool("ln", $"-s Config \"{Path.Combine(SmiLocal, "config")}\"");
            // These variables are process-wide, replace those set by the previous test, and are
            // inherited by child processes started later.
            System.Environment.SetEnvironmentVariable("smi_home", SmiHome);
            System.Environment.SetEnvironmentVariable("smi_local", SmiLocal);
            System.Environment.SetEnvironmentVariable("SMI_STUB_STATE", State);
            string path = System.Environment.GetEnvironmentVariable("PATH") ?? "";
            string stubs = Path.Combine(RepoRoot, "stubs", "bin");
            // The check keeps later instances from prepending the same folders again; stubs/bin
            // and .tools come first, joined with the Unix separator, so their tools are found
            // before system ones.
            if (!path.StartsWith(stubs))
            {
                System.Environment.SetEnvironmentVariable("PATH", $"{stubs}:{Path.Combine(RepoRoot, ".tools")}:{path}");
            }
            WriteSetupSettings(settings);
        }

        /// <summary>
        /// Writes setupsettings.json: the repo's template for this machine, then the given JSON
        /// merged over it.
        /// </summary>
        public void WriteSetupSettings(string? settings)
        {
            // Placeholders in the template become this instance's folders; the values land inside
            // JSON strings, so backslashes are doubled first.
            string template = File.ReadAllText(Path.Combine(RepoRoot, "setupsettings.local.json"))
                .Replace("@REPO@", Escape(RepoRoot)).Replace("@SMI_HOME@", Escape(SmiHome))
                .Replace("@SMI_LOCAL@", Escape(SmiLocal)).Replace("@STATE@", Escape(State))
                .Replace("@LOGS@", Escape(Logs));
            JsonNode merged = JsonNode.Parse(template)!;
            if (settings != null)
            {
                // The given JSON overrides the template key by key, e.g. template GeneralSettings
                // {A:1, B:2} merged with {"GeneralSettings": {"B": 0}} gives {A:1, B:0}.
                Merge(merged.AsObject(), JsonNode.Parse(settings)!.AsObject());
            }
            File.WriteAllText(Path.Combine(Config, "setupsettings.json"), merged.ToJsonString());
        }

        /// <summary>
        /// Builds configuration, logging and host exactly as Program.Main does.
        /// </summary>
        public IHost BuildHost()
        {
            // Disposes any earlier host so a test can rebuild after rewriting its settings.
            Host?.Dispose();
            // CreateConfiguration fills the static Configuration field that CreateHost then takes,
            // so this order is required, and setupsettings.json must already be written.
            ProgramType.GetMethod("CreateConfiguration", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
            var configuration = (IConfiguration)ProgramType.GetField("Configuration")!.GetValue(null)!;
            Host = (IHost)ProgramType.GetMethod("CreateHost", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { configuration })!;
            return Host;
        }

        /// <summary>
        /// Valid only after BuildHost; before it Host is null.
        /// </summary>
        public T Get<T>() where T : notnull => Host!.Services.GetRequiredService<T>();

        /// <summary>
        /// Runs one of Program's private static async methods (RunBootstrapperApplication, ...).
        /// </summary>
        public Task RunProgram(string method, params object[] args)
        {
            // Looks the method up by name among non-public statics; args must match its
            // parameters.
            return (Task)ProgramType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args)!;
        }

        public string ReadLog()
        {
            return string.Join("\n", Directory.GetFiles(Logs).Select(f =>
            {
                // FileShare.ReadWrite lets a log file still held open by the logger be read;
                // contents are joined with newlines in directory listing order.
                using var stream = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return new StreamReader(stream).ReadToEnd();
            }));
        }

        /// <summary>
        /// Runs a stand-in tool of stubs/bin (sc.exe, netsh.exe, ...) and returns its output.
        /// </summary>
        public static string Tool(string tool, string args)
        {
            var start = new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using var process = Process.Start(start)!;
            // Output is read to the end before waiting, so a tool with large output cannot block
            // on a full pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>
        /// Registers an instrument service with the sc.exe stand-in, as the factory setup does, and
        /// optionally starts it.
        /// </summary>
        public void AddService(string name, int port, bool start = true, string state = "Idle")
        {
            // The service's state file is written before it is registered and started.
            WriteServiceState(name, state);
            Tool("sc.exe", $"create TalviTo.SMI.Services.{name} binPath= \"mono {RepoRoot}/stubs/out/InstrumentService.exe --name {name} --url http://127.0.0.1:{port}/\" start= auto");
            if (start)
            {
                Tool("sc.exe", $"start TalviTo.SMI.Services.{name}");
                using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(2) };
                var watch = Stopwatch.StartNew();
                // Polls the health endpoint every 200 ms for up to 30 seconds; .Result wraps
                // failed requests and the 2-second client timeout in AggregateException, which
                // counts as not ready yet, and after 30 seconds the method returns without
                // failing.
                while (watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    try
                    {
                        if (client.GetAsync($"http://127.0.0.1:{port}/health").Result.IsSuccessStatusCode) return;
                    }
                    catch (AggregateException) { }
                    Thread.Sleep(200);
                }
            }
        }

        public void WriteServiceState(string name, string state, string environment = "Production")
        {
            Directory.CreateDirectory(Path.Combine(State, "services"));
            // Doubled braces are literal, giving e.g. {"state":"Idle","environment":"Production"}.
            File.WriteAllText(Path.Combine(State, "services", name + ".json"), $"{{\"state\":\"{state}\",\"environment\":\"{environment}\"}}");
        }

        public void Dispose()
        {
            Host?.Dispose();
            // Closes the process-wide logger so its files are complete before the next test.
            Serilog.Log.CloseAndFlush();
            // Each folder under State/scm is taken as a registered service name and stopped with
            // sc.exe.
            string scm = Path.Combine(State, "scm");
            if (Directory.Exists(scm))
            {
                foreach (string service in Directory.GetDirectories(scm))
                {
                    Tool("sc.exe", "stop " + Path.GetFileName(service));
                }
            }
        }

        private static void Merge(JsonObject target, JsonObject source)
        {
            // Iterates over a copy because source changes in the loop; each node leaves source
            // before joining target, since a JsonNode can have only one parent and attaching it
            // while still held throws.
            foreach (var pair in source.ToList())
            {
                source.Remove(pair.Key);
                // Only an object merged into an object recurses; arrays and scalars replace the
                // target's value whole.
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

        /// <summary>
        /// Doubles each backslash, e.g. C:\smi becomes C:\\smi, so the path stays a valid JSON
        /// string.
        /// </summary>
        private static string Escape(string path) => path.Replace("\\", "\\\\");

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // If no ancestor holds the solution file, dir ends null and reading FullName throws
            // while the static field is initialised.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "TalviTo.SMI.Install.Bootstrapper.sln")))
            {
                dir = dir.Parent;
            }
            return dir!.FullName;
        }
    }
}
