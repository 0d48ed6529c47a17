/*
 * Master switch for firewall setup plus named rules, kept in a dictionary that stays null unless
 * configured.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class FirewallRulesSettings
    {
        public bool SetFirewallRules { get; set; } = true;
        
        public Dictionary<string, FirewallRule>? FirewallRules { get; set; }
    }
}
