/*
 * Turns bootstrapper messages into log records and on-screen rows. MapLogEventTypeToArgs picks a
 * Microsoft.Extensions.Logging level and a row color for each LogEventType, and LogEvent writes
 * the result to the injected ILogger. The ListView overload first does that, then builds a
 * three-column row (local time, level, message). It inserts that row at the top of the list,
 * marshalling to the UI thread when needed.
 */
using System.Drawing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Models;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Install.Bootstrapper.Models;

namespace TalviTo.SMI.Install.Bootstrapper.ServiceAdapters
{
    public class LogEventAdapter : ILogEventAdapter
    {
        private readonly ILogger _logger;
        private readonly GeneralSettings generalSettings;
        
        public LogEventAdapter(ILogger<LogEventAdapter> logger, IOptions<GeneralSettings> generalSettings)
        {
            _logger = logger;
            this.generalSettings = generalSettings.Value;
        }

        /// <summary>
        /// Falls back to Information and white for any type not listed, the same result as Message.
        /// </summary>
        public LogEventArgs MapLogEventTypeToArgs(string msg, LogEventType logEventType, Exception? ex = null)
        {
            LogLevel logLevel = LogLevel.Information;
            Color color = Color.White;

            switch (logEventType)
            {
                case LogEventType.Message:
                    logLevel = LogLevel.Information;
                    color = Color.White;
                    break;
                case LogEventType.Warning:
                    logLevel = LogLevel.Warning;
                    color = Color.Yellow;
                    break;
                case LogEventType.Error:
                    logLevel = LogLevel.Error;
                    color = Color.LightPink;
                    break;
                // Success and Debug share the Information level and light green, so only the level
                // text in the ListView row tells them apart.
                case LogEventType.Success:
                case LogEventType.Debug:
                    logLevel = LogLevel.Information;
                    color = Color.LightGreen;
                    break;
                default:
                    logLevel = LogLevel.Information;
                    color = Color.White;
                    break;
            }

            return new LogEventArgs()
            {
                Message = msg,
                Color = color,
                LogLevel = logLevel,
                LogEventType = logEventType,
                Exception = ex
            };
        }

        /// <summary>
        /// Routes by level only: every level other than Warning and Error, including Debug-mapped
        /// events, is written as Information.
        /// </summary>
        public void LogEvent(LogEventArgs args)
        {
            switch (args.LogLevel)
            {
                case LogLevel.Information:
                    _logger.LogInformation(args.Message);
                    break;
                case LogLevel.Warning:
                    _logger.LogWarning(args.Message);
                    break;
                case LogLevel.Error:
                    // When an exception is present, it is passed to the logger alongside the
                    // message.
                    if (args.Exception != null)
                        _logger.LogError(args.Exception, args.Message);
                    else
                        _logger.LogError(args.Message);
                    break;
                default:
                    _logger.LogInformation(args.Message);
                    break;
            }

        }

        /// <summary>
        /// Logs before the try block, so the logger record exists even if building or inserting the
        /// row fails and that failure is caught and dropped.
        /// </summary>
        public void LogEvent(LogEventArgs args, System.Windows.Forms.ListView listView)
        {
            this.LogEvent(args);

            try
            {
                string logLevel = args.LogLevel.ToString();
                // Success and Debug both map to Information, so the row shows their own type name
                // instead, e.g. "Success" rather than "Information".
                if (args.LogEventType == LogEventType.Success || args.LogEventType == LogEventType.Debug)
                {
                    logLevel = args.LogEventType.ToString();
                }

                // UseItemStyleForSubItems is false, so each sub-item keeps its own BackColor and
                // Font set below. The first column holds the local time.
                var lvi = new System.Windows.Forms.ListViewItem
                {
                    UseItemStyleForSubItems = false,
                    Name = "",
                    Text = $"{DateTime.Now.ToString()}"
                };
                lvi.Font = new Font(lvi.Font, FontStyle.Regular);

                lvi.BackColor = args.Color;

                System.Windows.Forms.ListViewItem.ListViewSubItem lvsi;

                lvsi = new System.Windows.Forms.ListViewItem.ListViewSubItem(lvi, logLevel);
                lvsi.BackColor = args.Color;
                lvsi.Font = new Font(lvsi.Font, FontStyle.Regular);
                lvi.SubItems.Add(lvsi);

                var message = args.Message;
                // The row shows only the exception's Message after the text, while the full
                // exception goes to the logger.
                if (args.Exception != null)
                {
                    message += $" {args.Exception.Message}";
                }
                lvsi = new System.Windows.Forms.ListViewItem.ListViewSubItem(lvi, message);
                lvsi.BackColor = args.Color;
                lvsi.Font = new Font(lvsi.Font, FontStyle.Regular);
                lvi.SubItems.Add(lvsi);

                
                // From a background thread the insert is posted with BeginInvoke and runs later on
                // the UI thread, while the row itself is built on the calling thread. Index 0 puts
                // the newest entry on top.
                if (listView.InvokeRequired)
                {
                    listView.BeginInvoke(new MethodInvoker(() =>
                    {
                        listView.Items.Insert(0, lvi);
                    }));
                }
                else
                {
                    listView.Items.Insert(0, lvi);
                }

            }
            catch (Exception ex)
            {
                //This just fails silently
            }
        }

    }
}
