// Stand-in for the shortcut object of Windows Script Host's COM library (IWshRuntimeLibrary).
// Instead of a binary .lnk file, Save() writes the shortcut's fields as "Key=Value" lines to the
// .lnk path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShortcut : IWshShortcut
    {
        private readonly string path;

        public WshShortcut(string path)
        {
            this.path = path;
        }

        public string TargetPath { get; set; } = "";
        public string Arguments { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public int WindowStyle { get; set; } = 1;
        public string Description { get; set; } = "";

        public void Save()
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            File.WriteAllLines(path, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "WorkingDirectory=" + WorkingDirectory,
                "WindowStyle=" + WindowStyle,
                "Description=" + Description,
            });
        }
    }
}
