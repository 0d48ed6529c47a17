/*
 * Gives the AtoMx connection settings from a JSON file in the local config folder. On first use it
 * seeds that file from the options passed to the constructor. Read returns null on any failure and
 * leaves the reason in Error, which a later successful read does not clear.
 */
using System.Text.Json;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Common.AtoMxAccessManagement
{
    /// <summary>
    /// Reads &lt;smi_local&gt;/Config/AtoMxConnectionSettings.json, writing it first from the configured
    /// defaults when it does not exist yet.
    /// </summary>
    public class AtoMxAccessManagement : IAtoMxAccessManagement
    {
        /// <summary>
        /// Indented output keeps the seeded file readable by hand, and case-insensitive matching
        /// lets differently cased property names still bind.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };
        private readonly Constants constants = new Constants();
        private readonly AtoMxConnectionSettings defaultSettings;

        public string Error { get; set; } = "";

        public AtoMxAccessManagement(IOptions<AtoMxConnectionSettings> options)
        {
            defaultSettings = options.Value;
        }

        public AtoMxConnectionSettings? Read()
        {
            string file = Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory, "AtoMxConnectionSettings.json");
            try
            {
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                    // Seeding happens only when the file is absent, so once it exists, changes to
                    // the configured defaults no longer reach it.
                    File.WriteAllText(file, JsonSerializer.Serialize(defaultSettings, jsonOptions));
                }

                // A file holding the JSON literal null deserializes to null; it is turned into an
                // exception so it is reported like any other failure.
                return JsonSerializer.Deserialize<AtoMxConnectionSettings>(File.ReadAllText(file), jsonOptions)
                    ?? throw new JsonException("The file holds no settings.");
            }
            catch (Exception ex)
            {
                Error = $"Failed to read AtoMx connection settings '{file}': {ex.Message}";
                return null;
            }
        }
    }
}
