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
            // Mono's WindowsFormsSynchronizationContext sends every post (BackgroundWorker
            // completions and progress) to one control, made on the thread that first uses the
            // class: made here, that is this thread, which runs the main window, rather than the
            // splash screen's thread, whose message loop ends before the workers report.
            _ = WindowsFormsSynchronizationContext.AutoInstall;
        }
    }
}
