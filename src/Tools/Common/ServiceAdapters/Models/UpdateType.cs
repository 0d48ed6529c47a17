/*
 * Three update kinds, numbered 0 to 2 in the order listed.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Models
{
    public enum UpdateType
    {
        Online,
        Local,
        Manufacturing,
    }
}
