/*
 * Contract for the local file steps carried out below: pruning tray configurations, checking for
 * distortion correction files, locating and restoring an archived result, and copying a tray scan
 * area file.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.LocalConfigDependencyAdapter
{
    public interface ILocalConfigDependencyAdapter
    {
        string Error { get; set; }
        LocalConfigDependencyEvent LocalConfigDependencyEvent { get; set; }

        Task<bool> HandleTrayConfigurations();
        Task<bool> IsDistortionCorrectionInPlace();
        Task<string> LocateArchivedDistortionCorrectionResult();
        Task<bool> RestoreArchivedDistortionCorrectionResult(string archivedResultFile);
        Task<bool> HandleTrayScanAreaConfigurationFile(string trayScanAreaConfigurationFile);
    }
}
