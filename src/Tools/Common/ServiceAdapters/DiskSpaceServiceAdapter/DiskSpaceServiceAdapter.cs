using Microsoft.Extensions.Logging;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.DiskSpaceServiceAdapter
{
    public class DiskSpaceServiceAdapter : IDiskSpaceServiceAdapter
    {
        private readonly ILogger<DiskSpaceServiceAdapter> logger;

        public string Error { get; set; }

        public DiskSpaceServiceAdapter(ILogger<DiskSpaceServiceAdapter> logger)
        {
            this.logger = logger;
            this.Error = "";
        }

        /// <summary>
        /// True when the space free to this user is below alertLowDiskSpacePercent of the drive's
        /// size. A drive whose space cannot be read also counts as low (its space cannot be
        /// confirmed), with the reason in Error.
        /// </summary>
        public bool IsDiskSpaceLow(string drive, int alertLowDiskSpacePercent)
        {
            try
            {
                var driveInfo = new DriveInfo(drive);
                if (!driveInfo.IsReady || driveInfo.TotalSize <= 0)
                {
                    Error = $"Drive '{drive}' is not ready.";
                    logger.LogError(Error);
                    return true;
                }

                double freePercent = driveInfo.AvailableFreeSpace * 100.0 / driveInfo.TotalSize;
                logger.LogInformation("Drive {Drive}: {Free} of {Total} bytes free ({Percent:F1}%), alert below {Alert}%",
                    drive, driveInfo.AvailableFreeSpace, driveInfo.TotalSize, freePercent, alertLowDiskSpacePercent);
                return freePercent < alertLowDiskSpacePercent;
            }
            catch (Exception ex)
            {
                Error = $"Failed to read the free space of drive '{drive}': {ex.Message}";
                logger.LogError(ex, Error);
                return true;
            }
        }
    }
}
