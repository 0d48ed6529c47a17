namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    /// <summary>
    /// Folders are relative to &lt;smi_local&gt;.
    /// </summary>
    public class LocalConfigDependencySettings
    {
        public string TrayScanAreaConfigurationFile { get; set; } = "TrayScanAreaConfiguration.json";

        public string TrayConfigurationDirectory { get; set; } = @"Config\TrayConfigurations";

        /// <summary>
        /// Tray configurations in TrayConfigurationDirectory whose names match this pattern are old
        /// and removed by HandleTrayConfigurations.
        /// </summary>
        public string ObsoleteTrayConfigurationPattern { get; set; } = "*.old";

        public string DistortionCorrectionDirectory { get; set; } = @"Config\DistortionCorrection";

        /// <summary>
        /// Holds archived distortion correction results as .zip files.
        /// </summary>
        public string DistortionCorrectionArchiveDirectory { get; set; } = @"Archive\DistortionCorrection";
    }
}
