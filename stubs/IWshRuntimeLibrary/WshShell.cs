// Stand-in for Windows Script Host's COM class WshShell (IWshRuntimeLibrary), which cannot be had
// off Windows. Only CreateShortcut is provided.
namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// Returns an IWshShortcut for the .lnk path, as the COM object does; nothing is written
        /// until Save().
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }
}
