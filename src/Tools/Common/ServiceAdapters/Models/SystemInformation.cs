using System.Text.Json;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Models
{
    public class SystemInformation : ISystemInformation
    {
        private const string CleanInstallVersion = "0.0.0.0";
        /// <summary>
        /// Cancels the GET after five seconds; the HttpClient's own Timeout still applies as well.
        /// </summary>
        private static readonly TimeSpan environmentRequestTimeout = TimeSpan.FromSeconds(5);

        private readonly IVersionSettingsManagement versionSettingsManagement;
        private readonly IInstrumentSettingsManagement instrumentSettingsManagement;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly SMIServicesSettings smiServicesSettings;

        public string Error { get; set; } = "";

        public SystemInformation(IVersionSettingsManagement versionSettingsManagement,
            IInstrumentSettingsManagement instrumentSettingsManagement,
            IHttpClientFactory httpClientFactory,
            IOptions<SMIServicesSettings> smiServicesSettings)
        {
            this.versionSettingsManagement = versionSettingsManagement;
            this.instrumentSettingsManagement = instrumentSettingsManagement;
            this.httpClientFactory = httpClientFactory;
            this.smiServicesSettings = smiServicesSettings.Value;
        }

        /// <summary>
        /// The installed version from the version settings; versionFile is not used. A clean
        /// install, or a version file that cannot be read, gives "0.0.0.0".
        /// </summary>
        public string GetCosMxVersion(string? versionFile = null)
        {
            VersionSettings? versionSettings = versionSettingsManagement.Read();
            if (versionSettings == null)
            {
                // Error takes the reader's own message, so its wording comes from the settings
                // component.
                Error = versionSettingsManagement.Error;
                return CleanInstallVersion;
            }
            // An empty Version also gives the clean install value, but in that case Error is left
            // as it was.
            return string.IsNullOrEmpty(versionSettings.Version) ? CleanInstallVersion : versionSettings.Version;
        }

        /// <summary>
        /// Asks the service for its environment (GET api/environment) and waits for the answer, at
        /// most a few seconds; "" when it cannot be had. The service's named HttpClient is used; a
        /// service without one (no CheckHealth) is reached at its BaseUrl.
        /// </summary>
        public string GetServiceEnviroment(string serviceName)
        {
            try
            {
                HttpClient client = httpClientFactory.CreateClient(serviceName);
                // A client without a BaseAddress falls back to the BaseUrl of the first configured
                // service whose Name equals serviceName; the comparison is case-sensitive.
                if (client.BaseAddress == null)
                {
                    SMIWindowsService? service = smiServicesSettings.Services.Values.FirstOrDefault(s => s.Name == serviceName);
                    if (string.IsNullOrEmpty(service?.BaseUrl))
                    {
                        Error = $"Failed to get the environment of service '{serviceName}': no BaseUrl is configured.";
                        return "";
                    }
                    client.BaseAddress = new Uri(service!.BaseUrl!);
                }

                // Run off the calling (UI) thread so the blocking wait cannot deadlock on its
                // synchronization context.
                string json = Task.Run(async () =>
                {
                    using (var cancellation = new CancellationTokenSource(environmentRequestTimeout))
                    using (HttpResponseMessage response = await client.GetAsync("api/environment", cancellation.Token))
                    {
                        // A non-success status throws HttpRequestException, which the catch below
                        // turns into Error.
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                }).GetAwaiter().GetResult();

                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    // The body must be a JSON object with a property named exactly "environment".
                    // A missing property or a non-string value throws and is caught; a JSON null
                    // value gives "".
                    return document.RootElement.GetProperty("environment").GetString() ?? "";
                }
            }
            catch (Exception ex)
            {
                // GetAwaiter().GetResult() rethrows the inner exception rather than an
                // AggregateException, so this is the request's own message; a timeout arrives as a
                // cancellation exception.
                Error = $"Failed to get the environment of service '{serviceName}': {ex.Message}";
                return "";
            }
        }

        /// <summary>
        /// Reads the instrument settings on each call; a failed read returns "" and copies the
        /// reader's Error.
        /// </summary>
        public string GetAtoMxEnvironment()
        {
            InstrumentSettings? instrumentSettings = instrumentSettingsManagement.Read();
            if (instrumentSettings == null)
            {
                Error = instrumentSettingsManagement.Error;
                return "";
            }
            return instrumentSettings.AtomxEnvironment;
        }

        public string GetComputerName()
        {
            return System.Environment.MachineName;
        }

        public bool IsBootstrapperSupported(List<string> supportedVersions, string currentVersion, bool supportAllVersions)
        {
            // When supportAllVersions is true, the list is not read at all. Otherwise the match is
            // exact string equality, so "1.2.0" does not match "1.2".
            if (supportAllVersions || supportedVersions.Contains(currentVersion))
            {
                return true;
            }

            Error = $"The installed version {currentVersion} is not supported by this installer.";
            return false;
        }

        /// <summary>
        /// The target must be newer than the installed version, for every update type.
        /// </summary>
        public bool IsUpgradeSupported(string targetVersion, string currentVersion, UpdateType updateType)
        {
            // Version.TryParse needs two to four numeric parts: "1.2" parses, but "1" and
            // "1.2-beta" do not, and a failure on either side is an error.
            if (!Version.TryParse(targetVersion, out Version? target) || !Version.TryParse(currentVersion, out Version? current))
            {
                Error = $"Cannot compare versions: target '{targetVersion}', installed '{currentVersion}'.";
                return false;
            }

            if (target > current)
            {
                return true;
            }

            Error = $"The upgrade path from {currentVersion} to {targetVersion} is not supported: the target version must be newer than the installed version.";
            return false;
        }
    }
}
