/*
 * Decides whether the CGS SQLite database still holds batches that have not finished.
 * AreBatchesComplete opens the database read-only without pooling, confirms that a Batches table
 * exists, and then collects the name of every batch whose Status is not in FinishedStatuses. Each
 * outcome passes through LogEvent, which wraps the message in a DoWorkState on BatchEvent and, for
 * errors, also stores it in Error. A running batch or any exception gives false; a missing file or
 * a missing table gives true.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.BatchAdapter
{
    public class BatchAdapter : IBatchAdapter
    {
        /// <summary>
        /// A batch whose Status is one of these (exact, case-sensitive) is finished; any other
        /// status means it is still in progress.
        /// </summary>
        private static readonly string[] FinishedStatuses = { "Completed", "Aborted", "Failed" };

        private readonly ConnectionSettings connectionSettings;
        private readonly ILogger<BatchAdapter> logger;

        /// <summary>
        /// Holds the last error-level message; it starts empty, and a later successful check does
        /// not clear it.
        /// </summary>
        public string Error { get; set; }

        public BatchEvent BatchEvent { get; set; }

        public BatchAdapter(ILogger<BatchAdapter> logger, IOptions<ConnectionSettings> connectionSettings)
        {
            this.logger = logger;
            this.connectionSettings = connectionSettings.Value;
            this.BatchEvent = new BatchEvent();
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
                // For example, an exception gives "Failed to check the CGS batches: " followed by
                // the exception's message.
                msg += ": " + ex.Message;
            }

            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                // Because this overwrites, Error holds only the most recent error.
                Error = msg;
                format.IsBold = true;
            }

            DoWorkState doWorkState = new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            };

            BatchEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// No CGS database or no Batches table means nothing is running.
        /// </summary>
        public async Task<bool> AreBatchesComplete()
        {
            try
            {
                // Read-only mode keeps the check from creating or changing the file, and with
                // pooling off the file is released when the connection is disposed.
                var builder = new SqliteConnectionStringBuilder(connectionSettings.SqlLiteConnection) { Mode = SqliteOpenMode.ReadOnly, Pooling = false };
                // The file is checked first because opening a missing file read-only throws, and
                // that would be reported as an error instead of returning true.
                if (!File.Exists(builder.DataSource))
                {
                    LogEvent(LogEventType.Information, $"No CGS database at '{builder.DataSource}': no batches in progress.");
                    return true;
                }

                var running = new List<string>();
                using (var connection = new SqliteConnection(builder.ToString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        // Checking sqlite_master first avoids a "no such table" exception, which
                        // the catch would turn into false.
                        command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $table";
                        command.Parameters.AddWithValue("$table", "Batches");
                        // COUNT(*) comes back as a boxed integer; Convert turns it into a long for
                        // the comparison.
                        if (Convert.ToInt64(await command.ExecuteScalarAsync()) == 0)
                        {
                            LogEvent(LogEventType.Information, "The CGS database holds no batches: no batches in progress.");
                            return true;
                        }
                    }

                    using (var command = connection.CreateCommand())
                    {
                        // The three placeholders must match the three FinishedStatuses entries,
                        // which are bound by index below; a NULL Status would not be listed,
                        // because NOT IN against NULL is never true.
                        command.CommandText = "SELECT Name FROM Batches WHERE Status NOT IN ($s0, $s1, $s2) ORDER BY Id";
                        for (int i = 0; i < FinishedStatuses.Length; i++)
                        {
                            command.Parameters.AddWithValue("$s" + i, FinishedStatuses[i]);
                        }
                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                running.Add(reader.GetString(0));
                            }
                        }
                    }
                }

                if (running.Count > 0)
                {
                    // This is reported at Error level, so it also sets Error; for example, batches
                    // A and B give "2 batch(es) still in progress: A, B".
                    LogEvent(LogEventType.Error, $"{running.Count} batch(es) still in progress: {string.Join(", ", running)}");
                    return false;
                }

                LogEvent(LogEventType.Information, "All batches are complete.");
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a locked or unreadable file, counts as not complete.
                LogEvent(LogEventType.Error, "Failed to check the CGS batches", ex);
                return false;
            }
        }
    }
}
