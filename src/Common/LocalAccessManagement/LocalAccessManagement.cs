/*
 * Loads local access settings from the config folder without ever writing the file. When it
 * cannot, it falls back to a fresh LocalAccessSettings, so callers need no null check.
 */
using System.Text.Json;
using TalviTo.SMI.Common.Environment;

namespace TalviTo.SMI.Common.LocalAccessManagement
{
    /// <summary>
    /// Reads &lt;smi_local&gt;/Config/LocalAccessSettings.json. Never returns null: a missing or broken
    /// file gives the defaults (a broken one also sets Error).
    /// </summary>
    public class LocalAccessManagement : ILocalAccessManagement
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private readonly Constants constants = new Constants();

        public string Error { get; set; } = "";

        public LocalAccessSettings Read()
        {
            string file = Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory, "LocalAccessSettings.json");
            // A missing file is the normal unset case, so it returns defaults and leaves Error
            // untouched.
            if (!File.Exists(file))
            {
                return new LocalAccessSettings();
            }

            try
            {
                // Properties absent from the file keep their initializer values, so a partial file
                // still leaves software updates enabled.
                return JsonSerializer.Deserialize<LocalAccessSettings>(File.ReadAllText(file), jsonOptions)
                    ?? throw new JsonException("The file holds no settings.");
            }
            catch (Exception ex)
            {
                // Error is set only here and is not cleared by a later successful read.
                Error = $"Failed to read local access settings '{file}', using defaults: {ex.Message}";
                return new LocalAccessSettings();
            }
        }
    }
}
