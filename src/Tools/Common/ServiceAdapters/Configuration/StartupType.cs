/*
 * Startup modes an SMIWindowsService can take; Automatic is its default.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public enum StartupType
    {
        Automatic,
        Manual,
        Disabled,
    }
}
