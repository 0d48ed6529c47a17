/*
 * Stores InstrumentSettings as JSON in smi_local's config directory. Read treats a missing file as
 * defaults, not as an error, and Write creates the folder before replacing the file. Error keeps
 * the last failure and is never cleared by a later success.
 */
using System.Text.Json;
using TalviTo.SMI.Common.Environment;

namespace TalviTo.SMI.Common.Settings
{
    /// <summary>
    /// Reads and writes the instrument settings file, &lt;smi_local&gt;/Config/InstrumentSettings.json.
    /// </summary>
    public class InstrumentSettingsManagement : IInstrumentSettingsManagement
    {
        /// <summary>
        /// Shared by both methods: Write uses the indentation and Read the case-insensitive names,
        /// so a hand-edited key such as "instrumentsn" still binds.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };
        private readonly Constants constants = new Constants();

        public string Error { get; set; } = "";

        /// <summary>
        /// Built on every call from the directory constants.
        /// </summary>
        private string SettingsFile => Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory, "InstrumentSettings.json");

        /// <summary>
        /// No file yet gives new empty settings; a file that cannot be read or parsed gives null.
        /// </summary>
        public InstrumentSettings? Read()
        {
            string file = SettingsFile;
            if (!File.Exists(file))
            {
                // A missing file is not an error: Error is left untouched and the caller gets
                // empty strings.
                return new InstrumentSettings();
            }

            try
            {
                // A file holding only JSON null deserializes to null; throwing here sends it to
                // the same catch as unreadable or malformed files.
                return JsonSerializer.Deserialize<InstrumentSettings>(File.ReadAllText(file), jsonOptions)
                    ?? throw new JsonException("The file holds no settings.");
            }
            catch (Exception ex)
            {
                Error = $"Failed to read instrument settings '{file}': {ex.Message}";
                return null;
            }
        }

        public bool Write(InstrumentSettings instrumentSettings)
        {
            string file = SettingsFile;
            try
            {
                // Creating the folder first lets the very first write succeed when the config
                // directory does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                File.WriteAllText(file, JsonSerializer.Serialize(instrumentSettings, jsonOptions));
                return true;
            }
            catch (Exception ex)
            {
                Error = $"Failed to write instrument settings '{file}': {ex.Message}";
                return false;
            }
        }
    }
}
