/*
 * A named shortcut entry with a display name, a target and an Ignore switch.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class ShortCut
    {
        public string? Name { get; set; }
        public string? Target { get; set; }
        public bool Ignore { get; set; }
    }
}
