/*
 * Low-disk check contract: true means low or unreadable, with the reason in Error.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.DiskSpaceServiceAdapter
{
    public interface IDiskSpaceServiceAdapter
    {
        string Error { get; set; }

        bool IsDiskSpaceLow(string drive, int alertLowDiskSpacePercent);
    }
}
