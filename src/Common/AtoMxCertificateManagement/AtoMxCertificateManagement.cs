/*
 * Provides AtoMx certificate settings from a JSON file in the local config folder, creating that
 * file from the injected CertificateSettings the first time. Any failing step, from creating the
 * folder to parsing, yields null with the cause recorded in Error, and a later success does not
 * reset it.
 */
using System.Text.Json;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Common.AtoMxCertificateManagement
{
    /// <summary>
    /// Reads &lt;smi_local&gt;/Config/AtoMxCertificateSettings.json, writing it first from the configured
    /// defaults when it does not exist yet.
    /// </summary>
    public class AtoMxCertificateManagement : IAtoMxCertificateManagement
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };
        private readonly Constants constants = new Constants();
        private readonly CertificateSettings defaultSettings;

        public string Error { get; set; } = "";

        public AtoMxCertificateManagement(IOptions<CertificateSettings> options)
        {
            defaultSettings = options.Value;
        }

        public CertificateSettings? Read()
        {
            string file = Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory, "AtoMxCertificateSettings.json");
            try
            {
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                    // An existing file is never rewritten from the defaults, even when the
                    // defaults have changed since it was written.
                    File.WriteAllText(file, JsonSerializer.Serialize(defaultSettings, jsonOptions));
                }

                // A hand-edited file with differently cased property names still binds, and a JSON
                // null here becomes an exception so it is reported like other failures.
                return JsonSerializer.Deserialize<CertificateSettings>(File.ReadAllText(file), jsonOptions)
                    ?? throw new JsonException("The file holds no settings.");
            }
            catch (Exception ex)
            {
                // The message includes the full path, so it shows which smi_local folder was used.
                Error = $"Failed to read AtoMx certificate settings '{file}': {ex.Message}";
                return null;
            }
        }
    }
}
