/*
 * Logging contract: build LogEventArgs from a message and a LogEventType, then write them to the
 * log alone or also into a ListView.
 */
using System.Windows.Forms;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Install.Bootstrapper.ServiceAdapters
{
    public interface ILogEventAdapter
    {
        void LogEvent(LogEventArgs args);

        void LogEvent(LogEventArgs args, ListView listView);

        LogEventArgs MapLogEventTypeToArgs(string msg, LogEventType logEventType, Exception? ex = null);
    }
}
