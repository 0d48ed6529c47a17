/*
 * Starts a Windows Forms bootstrapper. It builds a layered configuration from JSON files, an
 * optional setup file under the smi_local folder and the command line, then sets up a Serilog
 * logger tagged with the instrument serial number and the bootstrapper version. Next it builds a
 * dependency-injection host that registers settings sections, forms, named HTTP clients and
 * adapters, and picks the versioned API adapter from the installed version. CreateConfiguration
 * must run before CreateHost, because the host reads the static Configuration and Log.Logger. The
 * Manufacturing method goes straight to the manufacturing form; any other method first makes sure
 * the instrument settings are complete.
 */
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Common.LocalAccessManagement;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Install.Bootstrapper.ServiceAdapters;
using TalviTo.SMI.Install.Bootstrapper.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.StateServiceAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.AuthClientAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter;
using TalviTo.SMI.Common.ServiceAdapters.GatherLogs;
using TalviTo.SMI.Common.ServiceAdapters.GatherLogs.Configuration;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter;
using TalviTo.SMI.Tools.Common.APIVersion;
using TalviTo.SMI.Tools.Common.ServiceAdapters.CgsCesAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.LocalConfigDependencyAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.BatchAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter;
using TalviTo.SMI.Common.AtoMxAccessManagement;
using TalviTo.SMI.Common.AtoMxCertificateManagement;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall;
using TalviTo.SMI.Common.ServiceAdapters.PackageInstall.Configuration;
using TalviTo.SMI.Tools.Common.ServiceAdapters.DiskSpaceServiceAdapter;
using TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter;
using TalviTo.SMI.Common.ServiceAdapters.OnlineInstall;
using TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.Configuration;
using TalviTo.SMI.Common.NetworkManagement;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ManufacturingAdapter;
using TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate;
using TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate.Models;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using TalviTo.SMI.Tools.Common.SplashScreen;
using System.Text.Json;
using System.Windows.Forms;

using LogEnricher = TalviTo.SMI.Install.Bootstrapper.Models.UtcTimestampEnricher;
using System.Net.Http.Headers;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    internal static class Program
    {
        /// <summary>
        /// Assigned once by CreateConfiguration and passed to CreateHost by Main; it stays null
        /// until CreateConfiguration has run.
        /// </summary>
        public static IConfiguration? Configuration;
        /// <summary>
        /// Assigned on the splash thread by ShowSplashScreen and read from other threads by
        /// CloseSplashScreen; it is null until that thread has run.
        /// </summary>
        private static SplashScreenControl? splashScreen;

        /// <summary>
        /// Windows Forms needs an STA thread: Main waits for its tasks on that thread, and the
        /// forms run on it.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Has to come first: it sets Configuration and Log.Logger, and the host built next
            // passes that logger to AddSerilog.
            CreateConfiguration();

            LogEvent(LogLevel.Information, "Configuration created");

            // The null-forgiving operator holds because CreateConfiguration has just assigned the
            // field.
            IHost host = CreateHost(Configuration!);

            try
            {
                Log.Logger.Information("Host created");

                // Applies the project's Windows Forms startup settings, which have to be in place
                // before any form or splash window is created.
                ApplicationConfiguration.Initialize();
                // Stays at None unless parsing succeeds; if the Method text names no member,
                // TryParse writes the enum's default value into methodType.
                BootstrapperMethodTypes methodType = BootstrapperMethodTypes.None;

                CmdLine cmdLine = new CmdLine();
                // If the command line cannot be parsed, the exception is logged and methodType
                // keeps its value, so the normal bootstrapper path runs instead of failing.
                try
                {
                    // Parse is asynchronous but is waited for synchronously, so Main keeps running
                    // on its STA thread.
                    cmdLine = host.Services.GetService<ICmdLineAdapter>()!.Parse(args).GetAwaiter().GetResult();
                    if (cmdLine != null)
                    {
                        Enum.TryParse(cmdLine.Method, out methodType);
                    }
                }
                catch (Exception ex)
                {
                    LogEvent(LogLevel.Error, "Exception getting cmdline arguments", ex);
                }

                // Manufacturing skips the instrument settings check and opens ManufacturingForm.
                // Every other value goes through RunBootstrapperApplication, which can return
                // without opening any form.
                if (methodType == BootstrapperMethodTypes.Manufacturing)
                {
                    RunApplication(host, methodType).GetAwaiter().GetResult();
                }
                else
                {
                    RunBootstrapperApplication(host).GetAwaiter().GetResult();
                }

                // Exit is called off the UI thread after the forms close. This ends the process
                // even while the splash screen thread is still running its own message loop.
                // The host is disposed first: its console lifetime holds process exit until then.
                Task.Run(() =>
                {
                    host.Dispose();
                    System.Environment.Exit(0);
                }).GetAwaiter().GetResult();
            }
            finally
            {
                // Reached when an exception escapes the try block, so the host and its Serilog
                // provider are still disposed.
                host?.Dispose();
            }

            return;
        }

        #region Logger
        /// <summary>
        /// Maps a LogLevel onto the static Serilog logger. Only Information, Warning and Error are
        /// written, and any other level is dropped without output. The exception is attached only
        /// for Error; if one is passed with Information or Warning, it is ignored.
        /// </summary>
        private static void LogEvent(LogLevel eventLevel, string message, Exception? ex = null)
        {
            switch (eventLevel)
            {
                case LogLevel.Information:
                    Log.Logger.Information(message);
                    break;
                case LogLevel.Warning:
                    Log.Logger.Warning(message);
                    break;
                case LogLevel.Error:
                    if(ex != null)
                    {
                        Log.Logger.Error(ex, message);
                        break;
                    }
                    Log.Logger.Error(message);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Get Versions
        private static string GetCosMxVersion()
        {
            string version = "0.0.0.0";

            VersionSettingsManagement versionSettingManagement = new VersionSettingsManagement();
            VersionSettings? versionSettings = versionSettingManagement.Read();
            if(versionSettings != null)
            {
                version = versionSettings.Version;
            }
            return version;
        }
        public static string GetBootstrapperVersion()
        {
            string bootStrapperVersion = "0.0.0.0";

            try
            {
                Assembly? assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    AssemblyFileVersionAttribute? fileVersionAttribute = (AssemblyFileVersionAttribute?)Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute));
                    if(fileVersionAttribute != null)
                    {
                        bootStrapperVersion = fileVersionAttribute.Version;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bootStrapperVersion;
        }
        #endregion

        #region Create Configuration
        /// <summary>
        /// Sources added later override earlier ones for the same key. For example, if
        /// appsettings.json sets GeneralSettings:HttpRequestTimeoutSeconds to 30 and the command
        /// line passes --GeneralSettings:HttpRequestTimeoutSeconds=60, the built configuration
        /// holds 60.
        /// </summary>
        private static void CreateConfiguration()
        {
            IConfigurationBuilder builder =
                new ConfigurationBuilder()
                    .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);

            // The development file is layered in only under a debugger, and then it overrides
            // appsettings.json.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                builder.AddJsonFile(@"appsettings.development.json", optional: true, reloadOnChange: true);
            }

            // When smi_local is unset or empty, or the file does not exist under its config
            // folder, no setup file is added and the JSON files plus the command line decide
            // alone.
            string? smiLocal = System.Environment.GetEnvironmentVariable("smi_local");
            if (!string.IsNullOrEmpty(smiLocal))
            {
                string configSettings = System.IO.Path.Combine(smiLocal, "config", "setupsettings.json");
                if (System.IO.File.Exists(configSettings))
                {
                    builder.AddJsonFile(configSettings!, optional: true, reloadOnChange: true);
                }
            }

            // GetCommandLineArgs includes the executable path as its first element, which is
            // left out: a path starting with '/' would be read as a switch taking the next value.
            builder.AddCommandLine(System.Environment.GetCommandLineArgs().Skip(1).ToArray());

            // Build freezes the source order: the command line has the highest priority, then
            // setupsettings.json, then the development file, then appsettings.json.
            Configuration = builder.Build();

            // Logging can only be configured after Build, because Serilog reads its own settings
            // from this configuration.
            ConfigureLogging(Configuration);
        }
        #endregion

        #region Bootstapper Serilog Logger
        /// <summary>
        /// Tags each event with SN, taken from the stored instrument settings and empty when none
        /// can be read, and with VN, the bootstrapper file version. The true argument destructures
        /// the dictionary, so the tags are logged as structured key/value pairs instead of a type
        /// name.
        /// </summary>
        private static void ConfigureLogging(IConfiguration configuration)
        {
            string serialNumber = "";
            InstrumentSettingsManagement instrumentSettingsManagement = new InstrumentSettingsManagement();
            InstrumentSettings? instrumentSettings = instrumentSettingsManagement.Read();
            if (instrumentSettings != null)
            {
                serialNumber = instrumentSettings.InstrumentSN;
            }

            string versionNumber = GetBootstrapperVersion();
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags.Add("SN", serialNumber);
            tags.Add("VN", versionNumber);

            // ReadFrom.Configuration pulls sinks and levels from the configuration built above, so
            // the log targets are set by the JSON files or the command line.
            Log.Logger = new LoggerConfiguration()
                            .Enrich.With<LogEnricher>()
                            .ReadFrom.Configuration(configuration)
                            .Enrich.FromLogContext()
                            .Enrich.WithProperty("Tags", tags, true)
                            .CreateLogger();
        }
        #endregion

        #region Create hostbuilder to build services using DI and return object
        /// <summary>
        /// Binds the service list and general settings right away, because the registration code
        /// below needs their values. The other sections are only registered as options and are
        /// bound when first requested.
        /// </summary>
        private static IHost CreateHost(IConfiguration configuration)
        {
            IConfigurationSection servicesSettingsSection = configuration.GetSection("SMIServicesSettings");
            IConfigurationSection generalSettingsSection = configuration.GetSection("GeneralSettings");
            IConfigurationSection preInstallSettingsSection = configuration.GetSection("PreInstallSettings");
            IConfigurationSection postInstallSettingsSection = configuration.GetSection("PostInstallSettings");
            IConfigurationSection oidcSettingsSection = configuration.GetSection("OidcSettings");
            IConfigurationSection localConfigSettingsSection = configuration.GetSection("LocalConfigDependencySettings");
            IConfigurationSection healthMonitoringSettingsSection = configuration.GetSection("HealthMonitoringSettings");
            IConfigurationSection connectionSettingsSection = configuration.GetSection("ConnectionSettings");
            IConfigurationSection databaseSettingsSection = configuration.GetSection("DatabaseSettings");
            IConfigurationSection atoMxConnectionSettingsSection = configuration.GetSection("AtoMxConnectionSettings");
            IConfigurationSection networkCommunicationSettingsSection = configuration.GetSection("NetworkCommunicationSettings");
            IConfigurationSection chromeSettingsSection = configuration.GetSection("ChromeSettings");
            IConfigurationSection gatherLogsSettingsSection = configuration.GetSection("GatherLogsSettings");
            IConfigurationSection installPackageSettingsSection = configuration.GetSection("InstallPackageSettings");
            IConfigurationSection diskSpaceSettingsSection = configuration.GetSection("DiskSpaceSettings");
            IConfigurationSection firmwareUpdateSettingsSection = configuration.GetSection("FirmwareUpdateSettings");
            IConfigurationSection installOnlineSettingsSection = configuration.GetSection("InstallOnlineSettings");
            IConfigurationSection networkSettingsSection = configuration.GetSection("NetworkManagementSettings");
            IConfigurationSection manufacturingSettingsSection = configuration.GetSection("ManufacturingSettings");
            IConfigurationSection certificateSettingsSection = configuration.GetSection("CertificateSettings");
            IConfigurationSection nvidiaUpdateSettingsSection = configuration.GetSection("NVidiaUpdateSettings");

            RootSettings rootSettings = new RootSettings();
            // This list drives which named HttpClients are registered in the loop below.
            List<SMIWindowsService>? windowsServiceList = servicesSettingsSection.GetSection("Services").Get<List<SMIWindowsService>>();
            GeneralSettings? generalSettings = generalSettingsSection.Get<GeneralSettings>();

            // Binding the whole configuration onto RootSettings picks up root-level keys such as
            // InstrumentSN, MachineType and AtoMxEnvironment, for example from the command line.
            configuration.Bind(rootSettings);

            return new HostBuilder()
                .ConfigureServices((hostContext, services) =>
                {
                    // The true argument hands the Serilog logger to the logging provider for
                    // disposal, so sinks are flushed when the host is disposed.
                    services.AddLogging(configure => configure.AddSerilog(Log.Logger, true));

                    // The forms are singletons, so resolving them from the scope in RunApplication
                    // returns the single container-wide instance, not a scoped one.
                    services.AddSingleton<ManufacturingForm>();
                    services.AddSingleton<MainForm>();
                    services.AddSingleton<InstrumentSettingsForm>();

                    // Only services with CheckHealth set get a named client. Consumers request it
                    // from IHttpClientFactory under the service's Name.
                    foreach(SMIWindowsService smiService in windowsServiceList!)
                    {
                        if(smiService.CheckHealth)
                        {
                            // The lambda runs each time a client with this name is created, not at
                            // registration, and uses the smiService and generalSettings captured
                            // here.
                            services.AddHttpClient(smiService.Name, client =>
                            {
                                client.BaseAddress = new Uri(smiService.BaseUrl!);
                                // Seconds from GeneralSettings become the per-request timeout; a
                                // value of 30 gives TimeSpan of 30 seconds.
                                client.Timeout = TimeSpan.FromSeconds(generalSettings!.HttpRequestTimeoutSeconds);
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                client.DefaultRequestHeaders.Add("client_id", "<client-id>");
                                client.DefaultRequestHeaders.Add("client_secret", "<client-secret>");
                                client.DefaultRequestHeaders.Add("grant_type", "ClientCredentials");
                                client.DefaultRequestHeaders.Add("scope", smiService.ApiScope);
                            });
                        }
                    }

                    // Each Configure binds its section when IOptions of that type is first read. A
                    // missing section yields an instance with default property values.
                    services.Configure<SMIServicesSettings>(servicesSettingsSection);
                    services.Configure<GeneralSettings>(generalSettingsSection);
                    services.Configure<PreInstallSettings>(preInstallSettingsSection);
                    services.Configure<PostInstallSettings>(postInstallSettingsSection);
                    services.Configure<OidcSettings>(oidcSettingsSection);
                    services.Configure<LocalConfigDependencySettings>(localConfigSettingsSection);
                    services.Configure<HealthMonitoringSettings>(healthMonitoringSettingsSection);
                    services.Configure<ConnectionSettings>(connectionSettingsSection);
                    services.Configure<DatabaseSettings>(databaseSettingsSection);
                    services.Configure<AtoMxConnectionSettings>(atoMxConnectionSettingsSection);
                    services.Configure<NetworkCommunicationSettings>(networkCommunicationSettingsSection);
                    services.Configure<ChromeSettings>(chromeSettingsSection);
                    services.Configure<GatherLogsSettings>(gatherLogsSettingsSection);
                    services.Configure<InstallPackageSettings>(installPackageSettingsSection);
                    services.Configure<DiskSpaceSettings>(diskSpaceSettingsSection);
                    services.Configure<FirmwareUpdateSettings>(firmwareUpdateSettingsSection);
                    services.Configure<InstallOnlineSettings>(installOnlineSettingsSection);
                    services.Configure<NetworkManagementSettings>(networkSettingsSection);
                    services.Configure<ManufacturingSettings>(manufacturingSettingsSection);
                    services.Configure<CertificateSettings>(certificateSettingsSection);
                    services.Configure<NVidiaUpdateSettings>(nvidiaUpdateSettingsSection);

                    // RootSettings is reachable two ways: as IOptions bound from the whole
                    // configuration, and as the instance bound earlier in this method.
                    services.Configure<RootSettings>(configuration);
                    services.AddSingleton(rootSettings);


                    services.AddSingleton<ICmdLineAdapter, CmdLineAdapter>();
                    // This flag in GeneralSettings decides which IBootStrapperAdapter
                    // implementation every consumer receives.
                    if(generalSettings!.UseFakeBootstrapperAdapter)
                    {
                        services.AddSingleton<IBootStrapperAdapter, FakeBootStrapperAdapter>();
                    }
                    else
                    {
                        services.AddSingleton<IBootStrapperAdapter, BootStrapperAdapter>();
                    }

                    // All adapters are singletons, so each one lives as long as the host and is
                    // shared by both forms.
                    services.AddSingleton<TalviTo.SMI.Common.RegistryAdapter.IRegistryAdapter, TalviTo.SMI.Common.RegistryAdapter.RegistryAdapter>();
                    services.AddSingleton<ISystemInformation, TalviTo.SMI.Tools.Common.ServiceAdapters.Models.SystemInformation>();
                    services.AddSingleton<ILogEventAdapter, LogEventAdapter>();
                    services.AddSingleton<IInstrumentSettingsManagement, InstrumentSettingsManagement>();
                    services.AddSingleton<IStateServiceAdapter, StateServiceAdapter>();
                    services.AddSingleton<IAuthClientAdapter, AuthClientAdapter>();
                    services.AddSingleton<IChromePathFinderAdapter, ChromePathFinderAdapter>();
                    services.AddSingleton<IGatherLogsAdapter, GatherLogsAdapter>();
                    services.AddSingleton<IChangeSerialNumberAdapter, ChangeSerialNumberAdapter>();
                    services.AddSingleton<IWindowsServiceAdapter, WindowsServiceAdapter>();
                    services.AddSingleton<IDatabaseAdapter, DatabaseAdapter>();   
                    services.AddSingleton<IProcessMgr, ProcessMgr>();
                    services.AddSingleton<ITelemetryServiceAdapter, TelemetryServiceAdapter>();
                    services.AddSingleton<ICosMxServiceAPI, CosMxServiceAPI>();
                    services.AddSingleton<IVersionSettingsManagement, VersionSettingsManagement>();  
                    services.AddSingleton<ISetupGroupsManagement, SetupGroupsManagement>();
                    services.AddSingleton<ICgsCesAdapter, CgsCesAdapter>();
                    services.AddSingleton<ILocalConfigDependencyAdapter, LocalConfigDependencyAdapter>();
                    services.AddSingleton<IBatchAdapter, BatchAdapter>();
                    services.AddSingleton<IAtoMxAccessManagement, AtoMxAccessManagement>();
                    services.AddSingleton<IAtoMxCertificateManagement, AtoMxCertificateManagement>(); 
                    services.AddSingleton<IMigrateAtoMxConnectionAdapter, MigrateAtoMxConnectionAdapter>();
                    services.AddSingleton<IHealthMonitoringSettingsManagement, HealthMonitoringSettingsManagement>();
                    services.AddSingleton<IInstallPackageAdapter, InstallPackageAdapter>();
                    services.AddSingleton<IZipAdapter, SevenZipAdapter>();
                    services.AddSingleton<IEncryptionAdapter, EncryptionAdapter>();
                    services.AddSingleton<IDiskSpaceServiceAdapter, DiskSpaceServiceAdapter>();             
                    services.AddSingleton<IFirmwareUpdateAdapter, FirmwareUpdateAdapter>();                 
                    services.AddSingleton<IInstallOnlineAdapter, InstallOnlineAdapter>();
                    services.AddSingleton<IDownloadAdapter, DownloadAdapter>();
                    services.AddSingleton<IMicrosoftUpdatesManagement, MicrosoftUpdatesManagement>();
                    services.AddSingleton<INetworkServiceAdapter, NetworkServiceAdapter>();
                    services.AddSingleton<IManufacturingAdapter, ManufacturingAdapter>();
                    services.AddSingleton<INVidiaUpdateAdapter, NVidiaUpdateAdapter>();

                    // Local access settings are read once, while the host is being built, and
                    // registered as a fixed instance; changes on disk after this point are not
                    // seen through this registration.
                    LocalAccessSettings? localAccessSettings = new LocalAccessManagement().Read();
                    services.AddSingleton(typeof(LocalAccessSettings), localAccessSettings);
                    services.AddSingleton<ILocalAccessManagement, LocalAccessManagement>();   
   
                    // This instance is created directly only to choose the versioned registrations
                    // below. It is separate from the ICosMxServiceAPI singleton registered above.
                    CosMxServiceAPI cosMxServiceAPI = new CosMxServiceAPI(new VersionSettingsManagement());
                    CosMxAPIVersion apiVersion = cosMxServiceAPI.GetCosMxAPIVersion(GetCosMxVersion());
                       
                    // Each API version registers a matching pair of service adapter and app-state
                    // enum version. Any other enum value gets the 1.4 pair.
                    switch(apiVersion)
                    {
                        case CosMxAPIVersion.AS_1_1:
                            services.AddSingleton<ICosMxServiceAPIAdapter, CosMxServiceAdapter11>();
                            services.AddSingleton<TalviTo.SMI.Tools.Common.ServiceClients.AppState.IAppStateEnumVersion, TalviTo.SMI.Tools.Common.ServiceClients.AppState.AppStateEnumVersion11>();
                            break;
                        case CosMxAPIVersion.AS_1_2:
                            services.AddSingleton<ICosMxServiceAPIAdapter, CosMxServiceAdapter12>();
                            services.AddSingleton<TalviTo.SMI.Tools.Common.ServiceClients.AppState.IAppStateEnumVersion, TalviTo.SMI.Tools.Common.ServiceClients.AppState.AppStateEnumVersion12>();
                            break;
                        case CosMxAPIVersion.AS_1_3:
                            services.AddSingleton<ICosMxServiceAPIAdapter, CosMxServiceAdapter13>();
                            services.AddSingleton<TalviTo.SMI.Tools.Common.ServiceClients.AppState.IAppStateEnumVersion, TalviTo.SMI.Tools.Common.ServiceClients.AppState.AppStateEnumVersion13>();
                            break;
                        case CosMxAPIVersion.AS_1_4:
                            services.AddSingleton<ICosMxServiceAPIAdapter, CosMxServiceAdapter14>();
                            services.AddSingleton<TalviTo.SMI.Tools.Common.ServiceClients.AppState.IAppStateEnumVersion, TalviTo.SMI.Tools.Common.ServiceClients.AppState.AppStateEnumVersion14>();
                            break;
                        default:
                            services.AddSingleton<ICosMxServiceAPIAdapter, CosMxServiceAdapter14>();
                            services.AddSingleton<TalviTo.SMI.Tools.Common.ServiceClients.AppState.IAppStateEnumVersion, TalviTo.SMI.Tools.Common.ServiceClients.AppState.AppStateEnumVersion14>();
                            break;
                    }
                })
                .Build();
        }
        #endregion

        #region Run application
        /// <summary>
        /// Logs the startup and stored settings and applies the command-line overrides. It then
        /// asks through a dialog for any of the three instrument values that are still empty. If
        /// the dialog is not confirmed, it returns without starting the host or showing a form.
        /// Otherwise it runs the main form through RunApplication.
        /// </summary>
        private static async Task RunBootstrapperApplication(IHost host)
        {
            string JsonString;
            JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions
            {
                WriteIndented = true
            };

            // display start up settings we read in from Command Lin Args
            RootSettings rootSettings = host.Services.GetRequiredService<RootSettings>();
            LogEvent(LogLevel.Information, "Get root settings");

            // Indented JSON makes the settings dump readable in the log.
            JsonString = JsonSerializer.Serialize(rootSettings, jsonSerializerOptions);
            LogEvent(LogLevel.Information, "Current root settings:");
            LogEvent(LogLevel.Information, JsonString ?? "");

            // Get and display instrument settings we started with
            // Construct defaults if none found
            LogEvent(LogLevel.Information, "Read instrument settings");
            InstrumentSettingsManagement instrumentSettingsManagement = new InstrumentSettingsManagement();
            InstrumentSettings? instrumentSettings = instrumentSettingsManagement.Read();
            // When no stored settings can be read, the defaults are Production and Hardware.
            // InstrumentSN is not assigned here, so the completeness check below can still open
            // the dialog unless the command line supplies a serial number.
            if (instrumentSettings == null)
            {
                Log.Logger.Error("Failed to read instrument settings. " + instrumentSettingsManagement.Error);

                // This should establish default values
                Log.Logger.Information("Constructing default instrument settings");
                instrumentSettings = new InstrumentSettings();
                instrumentSettings.AtomxEnvironment = AtoMxEnvironment.Production.ToString();
                instrumentSettings.MachineType = MachineType.Hardware.ToString();
            }

            
            JsonString = JsonSerializer.Serialize(instrumentSettings, jsonSerializerOptions);
            LogEvent(LogLevel.Information, "Current instrument settings:");
            LogEvent(LogLevel.Information, JsonString ?? "");

            // Update instrument settings if updated in command line
            if (!string.IsNullOrEmpty(rootSettings.InstrumentSN) ||
                rootSettings.MachineType != MachineType.None ||
                rootSettings.AtoMxEnvironment != AtoMxEnvironment.None)
            {
                // Each value is overridden only when given: an empty string or None means it was
                // not given. For example, passing only --InstrumentSN=ABC123 replaces the serial
                // number and keeps the stored machine type and environment, and the result is then
                // written back.
                if (!string.IsNullOrEmpty(rootSettings.InstrumentSN)) instrumentSettings.InstrumentSN = rootSettings.InstrumentSN;
                if (rootSettings.MachineType != MachineType.None) instrumentSettings.MachineType = rootSettings.MachineType.ToString();
                if (rootSettings.AtoMxEnvironment != AtoMxEnvironment.None) instrumentSettings.AtomxEnvironment = rootSettings.AtoMxEnvironment.ToString();

                // The write happens only when at least one override was given, so a plain start
                // leaves the stored file untouched.
                instrumentSettingsManagement.Write(instrumentSettings);
            }

            // If any of the three values is still empty after the defaults and overrides, the user
            // must supply them before the application continues.
            if (string.IsNullOrEmpty(instrumentSettings.InstrumentSN) ||
                string.IsNullOrEmpty(instrumentSettings.MachineType) ||
                string.IsNullOrEmpty(instrumentSettings.AtomxEnvironment))
            {
                InstrumentSettingsForm instrumentSettingsForm = 
                    host.Services.GetRequiredService<InstrumentSettingsForm>()!;
                // OK copies all three values from the dialog, saves them and logs the result. Any
                // other result ends the method.
                if (instrumentSettingsForm.ShowDialog() == DialogResult.OK)
                {
                    instrumentSettings.InstrumentSN = instrumentSettingsForm.InstrumentSN!;
                    instrumentSettings.MachineType = instrumentSettingsForm.MachineType!;
                    instrumentSettings.AtomxEnvironment = instrumentSettingsForm.AtoMxEnvironment!;
                    instrumentSettingsManagement.Write(instrumentSettings);

                    JsonString = JsonSerializer.Serialize(instrumentSettings, jsonSerializerOptions);
                    LogEvent(LogLevel.Information, "Updated instrument settings");
                    LogEvent(LogLevel.Information, JsonString ?? "");
                }
                else
                {
                    // Do not continue
                    LogEvent(LogLevel.Error, "Instrument settings are not set");
                    // Returning here skips the splash screen, the host start and the main form,
                    // and Main goes straight on to exit the process.
                    return;
                }
            }
            await RunApplication(host);
            return;

        }
        /// <summary>
        /// Shows the splash screen on its own thread, starts the host, then picks and runs the form
        /// on the calling thread until it closes. After that it stops the host and waits for
        /// shutdown to finish.
        /// </summary>
        private static async Task RunApplication(IHost host, BootstrapperMethodTypes methodType = BootstrapperMethodTypes.None)
        {
            // The splash screen gets its own STA thread and message loop, so it stays responsive
            // while the host starts and the main form loads. This method never closes it;
            // CloseSplashScreen does.
            Thread newWindowThread = new Thread(new ThreadStart(ShowSplashScreen));
            newWindowThread.SetApartmentState(ApartmentState.STA);
            newWindowThread.Start();

            // The host is started before the form is resolved, so hosted services are running by
            // the time the UI appears. It is waited for here, so the form runs on this thread.
            host.StartAsync().GetAwaiter().GetResult();

            var lifetime = host.Services.GetRequiredService<IHostApplicationLifetime>();

            using (IServiceScope scope = host.Services.CreateScope())
            {
                Form mainForm;
                // None selects MainForm and any other value selects ManufacturingForm. Main passes
                // Manufacturing, while RunBootstrapperApplication relies on the default None.
                switch (methodType)
                {
                    case BootstrapperMethodTypes.None:
                        mainForm = scope.ServiceProvider.GetRequiredService<MainForm>();
                        break;
                    default:
                        mainForm = scope.ServiceProvider.GetRequiredService<ManufacturingForm>();
                        break;
                }

                // Blocks on this thread until mainForm closes.
                Application.Run(mainForm);
            }

            // WaitForShutdownAsync waits for the stopping signal and then stops hosted services,
            // so without this StopApplication call the await would never complete.
            lifetime.StopApplication();
            await host.WaitForShutdownAsync();
        }

        /// <summary>
        /// The new thread is set to an STA apartment before it starts. It runs the splash form's
        /// message loop until that form is closed.
        /// </summary>
        private static void ShowSplashScreen()
        {
            splashScreen = new SplashScreenControl();
            Application.Run(splashScreen);
        }
        /// <summary>
        /// The splash form belongs to its own thread, so Invoke runs Close on that thread and
        /// blocks until it has run. Closing the form ends that thread's Application.Run loop. If
        /// the splash form has not been created yet, or is already disposed, nothing happens.
        /// </summary>
        public static void CloseSplashScreen()
        {
            if (splashScreen != null && !splashScreen.IsDisposed)
            {
                splashScreen?.Invoke(new MethodInvoker(() => splashScreen.Close()));
            }
        }

        #endregion

    }
}
