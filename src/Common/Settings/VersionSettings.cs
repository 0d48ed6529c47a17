namespace TalviTo.SMI.Common.Settings
{
    /// <summary>
    /// The installed instrument software version.
    /// </summary>
    public class VersionSettings
    {
        public string Version { get; set; } = "0.0.0.0";
    }
}
