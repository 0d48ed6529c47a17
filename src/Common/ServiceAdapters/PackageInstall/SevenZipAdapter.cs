using System.IO.Compression;

namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    /// <summary>
    /// Reads and extracts update packages, which are plain .zip archives, with
    /// System.IO.Compression. Entry names are compared case-insensitively and '\' counts as '/',
    /// as packages zipped on Windows may write them.
    /// </summary>
    public class SevenZipAdapter : IZipAdapter
    {
        /// <summary>
        /// The text of the entry at entryName (a path inside the archive), or null when the
        /// archive has no such entry. Throws when zipFile is missing or not a zip archive.
        /// </summary>
        public string? ReadEntryText(string zipFile, string entryName)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                ZipArchiveEntry? entry = archive.Entries.FirstOrDefault(e =>
                    string.Equals(EntryPath(e), entryName.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(entry.Open()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Extracts every entry under directory, overwriting files that exist, and returns the
        /// number of files written. Throws on an entry that would land outside directory.
        /// </summary>
        public int ExtractToDirectory(string zipFile, string directory)
        {
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            int files = 0;
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(root, EntryPath(entry)));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException($"The entry '{entry.FullName}' lies outside {directory}.");
                    }
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    entry.ExtractToFile(target, true);
                    files++;
                }
            }
            return files;
        }

        private static string EntryPath(ZipArchiveEntry entry)
        {
            return entry.FullName.Replace('\\', '/');
        }
    }
}
