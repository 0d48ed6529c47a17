/*
 * Holds one log entry's text, display color, logging level, event type and optional exception,
 * with defaults that describe an information entry. SetupError and SetupInformation set message,
 * color, level and type together, so those four stay consistent. Neither method touches Exception,
 * so a reused instance keeps any exception set earlier.
 */
using Microsoft.Extensions.Logging;
using TalviTo.SMI.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Models
{
    /// <summary>
    /// One entry for the log and the main window's event list.
    /// </summary>
    public class LogEventArgs
    {
        public string Message { get; set; } = "";
        public Color Color { get; set; } = Color.White;
        public LogLevel LogLevel { get; set; } = LogLevel.Information;
        public LogEventType LogEventType { get; set; } = LogEventType.Information;
        public Exception? Exception { get; set; }

        public void SetupError(string msg)
        {
            Message = msg;
            Color = Color.LightPink;
            LogLevel = LogLevel.Error;
            LogEventType = LogEventType.Error;
        }

        public void SetupInformation(string msg)
        {
            Message = msg;
            Color = Color.White;
            LogLevel = LogLevel.Information;
            LogEventType = LogEventType.Information;
        }
    }
}
