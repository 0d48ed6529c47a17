/*
 * One firewall entry: program, rule name, action, extra arguments, an Ignore switch that defaults
 * to false, and an Order number.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class FirewallRule
    {
        public string? Application { get; set; }
        public string? Name {  get; set; }
        public string? Action { get; set; }
        public string? Args { get; set; }
        public bool Ignore { get; set; } = false;
        
        public int Order {  get; set; }
    }
}
