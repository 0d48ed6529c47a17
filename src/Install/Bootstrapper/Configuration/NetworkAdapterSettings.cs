/*
 * Switch for network adapter setup, plus the relative path of its PowerShell setup script.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class NetworkAdapterSettings
    {
        public bool ConfigurePCBANetworks { get; set; } = true;
        public string NetworkAdapterSetupScript { get; set; } = @".\Assets\CosMxSupportScripts\CosMx_NetworkAdapterSetup.ps1";
    }
}
