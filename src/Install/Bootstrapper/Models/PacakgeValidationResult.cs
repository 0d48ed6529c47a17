/*
 * Outcome of checking a package: the Result flag, Error text, serial number, package path, and the
 * package and local version strings.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Models
{
    public class PacakgeValidationResult
    {
        public bool Result { get; set; }

        public string SerialNumber { get; set; }

        public string PackageFilePath {  get; set; }

        public string PackageVersion { get; set; }

        public string LocalVersion { get; set; }

        public string Error { get; set; }
    }
}
