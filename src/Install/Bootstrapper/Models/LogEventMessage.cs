/*
 * Holds one bootstrapper log message, built through a primary constructor in which a missing
 * format becomes a new EventLogFormat. MapLogLevelType turns a setup event kind into a
 * Microsoft.Extensions.Logging level.
 */
using Microsoft.Extensions.Logging;
using TalviTo.SMI.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.Models
{
    /// <summary>
    /// One log message with its display format, level and optional exception.
    /// </summary>
    public class LogEventMessage (string message, LogLevel level, EventLogFormat? format = null, Exception? exception = null)
    {
        public EventLogFormat Format { get; set; } = format ?? new EventLogFormat();
        public string Message { get; set; } = message;
        public LogLevel Level { get; set; } = level;

        public Exception? Exception { get; set; } = exception;

        /// <summary>
        /// Success and Debug map to LogLevel.None; any unlisted type stays Information.
        /// </summary>
        public void MapLogLevelType(LogEventType logEventType)
        {
            // The level is reset first, so the constructor's level never survives. Information,
            // Info and Initialization match no case and stay Information.
            Level = LogLevel.Information;
            switch (logEventType)
            {
                case LogEventType.Success:
                case LogEventType.Debug:
                    // LogLevel.None is not a level that Microsoft.Extensions.Logging writes
                    // messages at.
                    Level = LogLevel.None;
                    break;
                case LogEventType.Message:
                    Level = LogLevel.Information;
                    break;
                case LogEventType.Warning:
                    Level = LogLevel.Warning;
                    break;
                case LogEventType.Error:
                    Level = LogLevel.Error;
                    break;
            }
        }
    }
}
