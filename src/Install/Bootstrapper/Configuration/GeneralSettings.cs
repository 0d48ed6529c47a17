/*
 * Top-level options for the bootstrapper, bound through the options system, as the
 * IOptions<GeneralSettings> parameter of LogEventAdapter shows. Each initializer here is the value
 * used when configuration leaves that key out. The options mix timeouts, a group of UseFake and
 * Fake switches, version support rules, paths to EULA and user-action text files, Instruction
 * texts keyed by string, and a nested FormSettings. Properties without an initializer, which
 * includes most UseFake flags, start false.
 */
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class GeneralSettings
    {
        public int BackgroundWorkerTimeoutSeconds { get; set; } = 3;

        public bool UseFakeBootstrapperAdapter { get; set; }
        
        public bool UseFakeFailApplyUpdates { get; set; }
        
        public bool UseFakeLocalApplyUpdates { get; set; }

        public bool UseFakeFailGetLatestVersion { get; set; }
        
        public bool UseFakeFailPreInstallation {  get; set; }
        
        public bool UseFakeFailPostInstallation {  get; set; }
        
        /// <summary>
        /// Unlike the other UseFake flags, these two default to true, so configuration must set
        /// them to false explicitly to turn them off.
        /// </summary>
        public bool UseFakeStopServices { get; set; } = true;

        public bool UseFakeStartServices { get; set; } = true;

        public bool OverrideLock { get; set; } = false;

        public bool ShowEvents { get; set; } = false;

        public bool FakeNetworkDisconnected { get; set; }

        public string CosMxUrl { get; set; } = "https://localhost:5801/";

        public int FakeDelayMilliseconds { get; set; } = 1000;

        public int HttpRequestTimeoutSeconds { get; set; } = 100;

        public string UpdateType { get; set; } = ""; //If not empty then it will be passed into the Apply Updates

        public string UpdateMode { get; set; } = "wyUpdate"; //UnknownMode, wyUpdate, ManufacturingMode, RegularMode

        public List<string> SupportedVersions { get; set; } = [];
        
        public bool SupportAllVersions { get; set; } = true;

        public string ContentLocationEula { get; set; } = @"C:\CosMxSetup\Eula.txt";

        public string ContentLocationUserAction { get; set; } = @"C:\CosMxSetup\UserAction.txt";

        public string FakeLatestVersion { get; set; } = "0.0.0.0";

        public string DefaultSetupUri { get; set; } = "http://setup.atomx.example/CosMx";

        public Dictionary<string, Instruction> Instructions { get; set; } = [];

        public FormSettings FormSettings { get; set; } = new FormSettings();

        public bool AutoCloseOnSuccess { get; set; } = true;

        public bool LaunchBrowser { get; set; } = true;
    }
}
