/*
 * Writes the given install result, stamped with the current UTC time, over any earlier record.
 * Write returns false and sets Error instead of throwing.
 */
using System.Text.Json;
using TalviTo.SMI.Common.Environment;

namespace TalviTo.SMI.Common.Install
{
    /// <summary>
    /// Records the last install result in &lt;smi_local&gt;/Config/InstallResult.json.
    /// </summary>
    public class InstallResultManagement
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true };
        private readonly Constants constants = new Constants();

        public string Error { get; set; } = "";

        public bool Write(InstallResult installResult)
        {
            string file = Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory, "InstallResult.json");
            try
            {
                // The anonymous object adds TimeUtc without changing InstallResult, and its
                // property names become the JSON keys Result, FailureReason and TimeUtc.
                var record = new
                {
                    installResult.Result,
                    installResult.FailureReason,
                    TimeUtc = DateTime.UtcNow,
                };
                // Creates the config folder on a fresh machine, so the write does not fail for a
                // missing directory.
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                File.WriteAllText(file, JsonSerializer.Serialize(record, jsonOptions));
                return true;
            }
            catch (Exception ex)
            {
                Error = $"Failed to write install result '{file}': {ex.Message}";
                return false;
            }
        }
    }
}
