namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    /// <summary>
    /// What the .NET WinForms generator writes for newer targets, by hand for net48.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Loads the font configuration once on this thread, before the splash screen's thread
            // and the first form create fonts at the same time (Mono's font lookup is not safe
            // to initialise from two threads at once).
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.MeasureString("CosMx", Control.DefaultFont);
            }
            // Mono's WindowsFormsSynchronizationContext sends every post (BackgroundWorker
            // completions and progress) to one control, made on the thread that first uses the
            // class: made here, that is this thread, which runs the main window, rather than the
            // splash screen's thread, whose message loop ends before the workers report.
            _ = WindowsFormsSynchronizationContext.AutoInstall;
        }
    }
}
