/*
 * The operations the bootstrapper can be asked to run, with None as the default value, zero.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Models
{
    public enum BootstrapperMethodTypes
    {
        None,
        LatestVersion,
        ApplyUpdate,
        ExtractPacakge,
        GetPackageVersion,
        StopServices,
        StartServices,
        Manufacturing,
    }
}
