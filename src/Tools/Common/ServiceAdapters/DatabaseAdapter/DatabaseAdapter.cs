/*
 * Backs up the CGS SQLite database and creates its indexes, reporting progress through
 * DatabaseEvent. Neither public method throws: each catches every exception, passes it to LogEvent
 * at Error level, which stores the message in Error and raises it bold, and returns false.
 * BackupDatabase takes the database path from ConnectionSettings and the target folder from
 * DatabaseSettings, while CreateCgsIndexes works on the connection string it is given. Every
 * connection is opened without pooling and disposed before the method returns.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.DatabaseAdapter
{
    /// <summary>
    /// The CGS SQLite database. Its table that these indexes serve:
    /// Batches(Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, Status TEXT NOT NULL, CreatedUtc TEXT NOT NULL, CompletedUtc TEXT).
    /// </summary>
    public class DatabaseAdapter : IDatabaseAdapter
    {
        /// <summary>
        /// Each statement uses IF NOT EXISTS, so running them again leaves existing indexes alone;
        /// the Batches table must exist, or the statements fail.
        /// </summary>
        private static readonly string[] CgsIndexes =
        {
            "CREATE INDEX IF NOT EXISTS IX_Batches_Status ON Batches (Status)",
            "CREATE INDEX IF NOT EXISTS IX_Batches_CreatedUtc ON Batches (CreatedUtc)"
        };

        private readonly ConnectionSettings connectionSettings;
        private readonly DatabaseSettings settings;
        private readonly ILogger<DatabaseAdapter> logger;

        /// <summary>
        /// Last error-level message; a later success does not reset it.
        /// </summary>
        public string Error { get; set; }

        public DatabaseEvent DatabaseEvent { get; set; }

        public DatabaseAdapter(ILogger<DatabaseAdapter> logger, IOptions<ConnectionSettings> connectionSettings, IOptions<DatabaseSettings> options)
        {
            this.logger = logger;
            this.connectionSettings = connectionSettings.Value;
            this.settings = options.Value;
            this.DatabaseEvent = new DatabaseEvent();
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
                // For example, an exception gives "Failed to back up the CGS database: " followed
                // by the exception's message.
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

            DatabaseEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// SQLite's online backup of the CGS database into BackupDirectory as &lt;sn&gt;_CGS_&lt;yyyyMMddHHmmss&gt;.db.
        /// Connections are not pooled, so no file stays open afterwards.
        /// </summary>
        public async Task<bool> BackupDatabase(string serialNumber)
        {
            try
            {
                // The source opens read-only, so the backup cannot change the live database.
                var source = new SqliteConnectionStringBuilder(connectionSettings.SqlLiteConnection) { Mode = SqliteOpenMode.ReadOnly, Pooling = false };
                // A missing database is an error here, whereas the batch check treats a missing
                // file as nothing running.
                if (!File.Exists(source.DataSource))
                {
                    LogEvent(LogEventType.Error, $"CGS database '{source.DataSource}' not found.");
                    return false;
                }

                // Does nothing if the folder exists, and creates any missing parent folders.
                Directory.CreateDirectory(settings.BackupDirectory);
                // serialNumber goes into the file name as given, so characters not allowed in file
                // names make the backup fail and return false.
                string backupFile = Path.Combine(settings.BackupDirectory, $"{serialNumber}_CGS_{DateTime.Now:yyyyMMddHHmmss}.db");
                // No Mode is set, so the default ReadWriteCreate applies and the backup file is
                // created.
                var destination = new SqliteConnectionStringBuilder { DataSource = backupFile, Pooling = false };

                using (var sourceConnection = new SqliteConnection(source.ToString()))
                using (var destinationConnection = new SqliteConnection(destination.ToString()))
                {
                    // Only the source is opened; BackupDatabase opens the closed destination
                    // connection itself.
                    await sourceConnection.OpenAsync();
                    // A synchronous call that blocks until the whole database has been copied into
                    // the destination file.
                    sourceConnection.BackupDatabase(destinationConnection);
                }

                LogEvent(LogEventType.Information, $"CGS database backed up to {backupFile}");
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, "Failed to back up the CGS database", ex);
                return false;
            }
        }

        /// <summary>
        /// Creates the CGS indexes in one transaction; the database must exist.
        /// </summary>
        public async Task<bool> CreateCgsIndexes(string connectionString)
        {
            try
            {
                // ReadWrite rather than ReadWriteCreate: a missing file fails to open instead of
                // becoming a new empty database, and the caught error returns false.
                var builder = new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadWrite, Pooling = false };
                using (var connection = new SqliteConnection(builder.ToString()))
                {
                    await connection.OpenAsync();
                    // If the second statement fails, disposing the uncommitted transaction rolls
                    // back the first one too.
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (string statement in CgsIndexes)
                        {
                            using (var command = connection.CreateCommand())
                            {
                                // Microsoft.Data.Sqlite throws if a command on a connection with a
                                // pending transaction does not name that transaction.
                                command.Transaction = transaction;
                                command.CommandText = statement;
                                await command.ExecuteNonQueryAsync();
                            }
                        }
                        // Reached only after every statement has succeeded.
                        transaction.Commit();
                    }
                }

                LogEvent(LogEventType.Information, "CGS database indexes created.");
                return true;
            }
            catch (Exception ex)
            {
                LogEvent(LogEventType.Error, "Failed to create the CGS database indexes", ex);
                return false;
            }
        }
    }
}
