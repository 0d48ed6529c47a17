namespace TalviTo.SMI.Common.LocalAccessManagement
{
    /// <summary>
    /// Local access settings: whether the instrument runs without AtoMx and what its administrator allows.
    /// </summary>
    public class LocalAccessSettings
    {
        public bool EnableLocalMode { get; set; }
        public AdministrationSettings AdministrationSettings { get; set; } = new AdministrationSettings();
    }
}
