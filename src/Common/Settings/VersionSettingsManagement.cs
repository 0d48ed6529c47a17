/*
 * Reads the installed version from smi_home and returns a new VersionSettings when no file exists,
 * never an error. Error keeps the last failure and is never cleared by a later success.
 * InstallOnlineAdapter uses the same file's absence to skip uninstalling.
 */
using System.Text.Json;
using TalviTo.SMI.Common.Environment;

namespace TalviTo.SMI.Common.Settings
{
    /// <summary>
    /// Reads the installed software version from &lt;smi_home&gt;/VersionSettings.json; no file means a
    /// clean install, version "0.0.0.0".
    /// </summary>
    public class VersionSettingsManagement : IVersionSettingsManagement
    {
        /// <summary>
        /// Case-insensitive, so "version" in the file binds to Version.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private readonly Constants constants = new Constants();

        public string Error { get; set; } = "";

        public VersionSettings? Read()
        {
            string file = Path.Combine(constants.SmiHomeDirectory, "VersionSettings.json");
            if (!File.Exists(file))
            {
                return new VersionSettings();
            }

            try
            {
                // A file holding only JSON null throws into the catch. The Version text is
                // returned as read, without being parsed.
                return JsonSerializer.Deserialize<VersionSettings>(File.ReadAllText(file), jsonOptions)
                    ?? throw new JsonException("The file holds no version.");
            }
            catch (Exception ex)
            {
                Error = $"Failed to read version settings '{file}': {ex.Message}";
                return null;
            }
        }
    }
}
