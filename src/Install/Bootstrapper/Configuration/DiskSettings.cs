namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    /// <summary>
    /// Data disk preparation through diskpart.
    /// </summary>
    public class DiskSettings
    {
        public bool ConfigureDisk { get; set; } = true;

        public string DiskTool { get; set; } = @"diskpart.exe"; //requires admin rights

        public string DiskToolArgs { get; set; } = @"/s {0}"; //input 1 with path to configuration file for diskpart (allows external config to same file is not overwritten)

        /// <summary>
        /// -1 is the default for the diskpart timeout.
        /// </summary>
        public int DiskToolTimeoutSeconds { get; set; } = -1;

        public int DiskNumber { get; set; } = 1;
        
        public string FileSystem { get; set; } = "ntfs";

        /// <summary>
        /// Allocation unit size in bytes.
        /// </summary>
        public int AllocationUnit { get; set; } = 2048;

        public string VolumnLabel { get; set; } = "Data";

        public string DriveLetter { get; set; } = "D";

        public bool PerformQuick { get; set; } = true;

    }
}
