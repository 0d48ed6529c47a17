/*
 * Serial number and package path from user input, either of which may be null.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Models
{
    public class UserInputResult
    {
        public string? SerialNumber { get; set; }
        public string? PackageFilePath { get; set; }
    }
}
