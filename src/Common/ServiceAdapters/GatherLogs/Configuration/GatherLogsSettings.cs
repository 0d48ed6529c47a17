namespace TalviTo.SMI.Common.ServiceAdapters.GatherLogs.Configuration
{
    public class GatherLogsSettings
    {
        /// <summary>
        /// Folders of earlier installations that DeletePreviousInstalls removes when they exist.
        /// </summary>
        public List<string> PreviousInstallPaths { get; set; } = new List<string>();
    }
}
