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
        }
    }
}
