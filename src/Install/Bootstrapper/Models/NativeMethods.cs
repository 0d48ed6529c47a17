using System.Runtime.InteropServices;

namespace TalviTo.SMI.Install.Bootstrapper.Models
{
    /// <summary>
    /// Used to disable the X box at top of form (the x box is dangerous)
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// System menu entry for the close button; MF_GRAYED with MF_BYCOMMAND greys it out through
        /// EnableMenuItem.
        /// </summary>
        public const int SC_CLOSE = 0xF060;
        public const int MF_BYCOMMAND = 0x00000000;
        public const int MF_ENABLED = 0x00000000;
        public const int MF_GRAYED = 0x00000001;

        /// <summary>
        /// With revert false this returns the window's menu handle so it can be changed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool revert);

        [DllImport("user32.dll")]
        public static extern int EnableMenuItem(IntPtr hMenu, int IDEnableItem, int enable);

        [DllImport("user32.dll")]
        public static extern bool DrawMenuBar(IntPtr hWnd);

        /// <summary>
        /// Greys out or enables the close command of the window's system menu.
        /// </summary>
        public static void SetCloseButton(IntPtr hWnd, bool enable)
        {
            IntPtr hMenu = GetSystemMenu(hWnd, false);
            if (hMenu != IntPtr.Zero)
            {
                EnableMenuItem(hMenu, SC_CLOSE, MF_BYCOMMAND | (enable ? MF_ENABLED : MF_GRAYED));
                DrawMenuBar(hWnd);
            }
        }
    }
}
