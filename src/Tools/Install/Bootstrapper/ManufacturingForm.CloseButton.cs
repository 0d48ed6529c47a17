namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    public partial class ManufacturingForm
    {
        /// <summary>
        /// The screen's DPI, read once when the form is built. Mono's WinForms has no
        /// Control.DeviceDpi, so the form reads it from the screen's graphics instead.
        /// </summary>
        private new int DeviceDpi
        {
            get
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return (int)graphics.DpiX;
                }
            }
        }

        /// <summary>
        /// Greys out the close command of the system menu while work runs, and enables it again.
        /// </summary>
        private void DisableCloseButton(bool disable)
        {
            IntPtr hMenu = GetSystemMenu(Handle, false);
            if (hMenu != IntPtr.Zero)
            {
                EnableMenuItem(hMenu, SC_CLOSE, (uint)(MF_BYCOMMAND | (disable ? MF_GRAYED : MF_ENABLED)));
                DrawMenuBar(Handle);
            }
        }
    }
}
