// Stand-in for Windows Script Host's COM interface IWshShortcut (IWshRuntimeLibrary): the shortcut
// fields the setup tool sets, and Save().
namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }

        void Save();
    }
}
