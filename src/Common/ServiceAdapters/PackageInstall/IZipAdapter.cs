/*
 * Contract for reading one archive entry as text and extracting a whole archive, returning how
 * many files were written.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    public interface IZipAdapter
    {
        string? ReadEntryText(string zipFile, string entryName);

        int ExtractToDirectory(string zipFile, string directory);
    }
}
