namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class DiskSpaceSettings
    {
        /// <summary>
        /// Free space, in percent of the drive, below which the drive counts as low.
        /// </summary>
        public int AlertLowDiskSpacePercent { get; set; } = 10;
    }
}
