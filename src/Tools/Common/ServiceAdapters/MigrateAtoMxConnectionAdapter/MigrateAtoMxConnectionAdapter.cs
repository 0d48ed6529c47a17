/*
 * Merges a legacy AtoMx connection settings JSON file into AtoMxConnectionSettings.json in the SMI
 * Config folder, then renames the legacy file so a later run finds nothing to migrate. Values are
 * copied as raw JsonElements, keyed by top-level property name. They only fill gaps: a value
 * already present in the current file is kept unless it is null or an empty string. LogEvent
 * raises MigrateAtoMxConnectionEvent for every message and records error text in Error.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.Environment;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.MigrateAtoMxConnectionAdapter
{
    public class MigrateAtoMxConnectionAdapter : IMigrateAtoMxConnectionAdapter
    {
        /// <summary>
        /// Indented output keeps the rewritten settings file readable by hand.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true };

        private readonly ConnectionSettings settings;
        private readonly ILogger<MigrateAtoMxConnectionAdapter> logger;
        private readonly Constants constants = new Constants();

        public string Error { get; set; }

        public MigrateAtoMxConnectionEvent MigrateAtoMxConnectionEvent { get; set; }

        public MigrateAtoMxConnectionAdapter(ILogger<MigrateAtoMxConnectionAdapter> logger, IOptions<ConnectionSettings> options)
        {
            this.logger = logger;
            this.settings = options.Value;
            this.MigrateAtoMxConnectionEvent = new MigrateAtoMxConnectionEvent();
            this.Error = "";
        }

        /// <summary>
        /// Error-level messages also overwrite Error and are shown bold; an exception's message is
        /// appended after ": ".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            string msg = message ?? "";

            if (ex != null)
            {
                msg += ": " + ex.Message;
            }

            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                Error = msg;
                format.IsBold = true;
            }

            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            };

            MigrateAtoMxConnectionEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// Top-level keys that AtoMxConnectionSettings.json lacks, or holds as null or an empty
        /// string, are taken from the legacy file, which is then renamed to &lt;name&gt;.migrated.
        /// </summary>
        public async Task<bool> Migrate()
        {
            string configDirectory = Path.Combine(constants.SmiLocalDirectory, constants.ConfigDirectory);
            string legacyFile = Path.Combine(configDirectory, settings.LegacyAtoMxConnectionSettingsFile);
            string settingsFile = Path.Combine(configDirectory, "AtoMxConnectionSettings.json");

            // This check sits outside the try; a missing legacy file counts as success, so runs
            // after the rename return true and change nothing.
            if (!File.Exists(legacyFile))
            {
                LogEvent(LogEventType.Information, "No legacy AtoMx connection settings to migrate.");
                return true;
            }

            try
            {
                // Both files must hold a JSON object at the root; any other root makes Deserialize
                // throw, and the catch returns false.
                var legacy = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(legacyFile));
                var current = File.Exists(settingsFile)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(settingsFile))
                    : new Dictionary<string, JsonElement>();

                int migrated = 0;
                foreach (var pair in legacy)
                {
                    // Dictionary keys compare case-sensitively, so "Host" and "host" stay as
                    // separate keys. For example, current {"Host":"","Port":8080} with legacy
                    // {"Host":"a","Port":9000,"User":"u"} gives Host "a", keeps Port 8080 and adds
                    // User, so migrated is 2. Whitespace, 0 and false count as set values.
                    if (!current.TryGetValue(pair.Key, out JsonElement value)
                        || value.ValueKind == JsonValueKind.Null
                        || (value.ValueKind == JsonValueKind.String && value.GetString() == ""))
                    {
                        current[pair.Key] = pair.Value;
                        migrated++;
                    }
                }

                // The merged file is written before the rename; if the rename then fails, the next
                // run merges again, which adds nothing for keys that are already filled.
                File.WriteAllText(settingsFile, JsonSerializer.Serialize(current, jsonOptions));

                string migratedFile = legacyFile + ".migrated";
                // File.Delete does not throw for a missing file, and removing an old .migrated
                // copy lets File.Move succeed, because this Move overload throws when the
                // destination already exists.
                File.Delete(migratedFile);
                File.Move(legacyFile, migratedFile);

                LogEvent(LogEventType.Information, $"Migrated {migrated} AtoMx connection setting(s) from {legacyFile}");
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, $"Failed to migrate AtoMx connection settings from '{legacyFile}'", ex);
                return false;
            }
        }
    }
}
