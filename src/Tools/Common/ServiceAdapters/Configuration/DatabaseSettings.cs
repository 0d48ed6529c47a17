/*
 * Settings for the folder where DatabaseAdapter writes CGS database backups.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class DatabaseSettings
    {
        public string BackupDirectory { get; set; } = @"C:\Gemini\Backup";
    }
}
