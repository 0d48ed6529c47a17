/*
 * Restart step: shutdown.exe with /r /t 3 restarts after three seconds, and RebootDelaySeconds
 * holds a matching 3.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class RebootSettings
    {
        public bool Reboot { get; set; } = true;
        public string RebootTool { get; set; } = @"shutdown.exe";
        public string RebootToolArgs { get; set; } = @"/r /t 3";
        public int RebootDelaySeconds { get; set; } = 3;
    }
}
