/*
 * Downloads a file over HTTP into a local path, streaming the body to disk and reporting start,
 * progress, completion and errors through DownloadEvent. Every message goes through LogEvent,
 * which copies error messages into Error and writes exceptions to the logger. DownloadFile returns
 * false instead of throwing. One HttpClient with the configured download timeout serves every call
 * on an instance.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.Configuration;

namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall
{
    public class DownloadAdapter : IDownloadAdapter
    {
        private readonly ILogger<DownloadAdapter> logger;
        private readonly HttpClient httpClient;

        /// <summary>
        /// Holds the last error message; later successful downloads leave it unchanged.
        /// </summary>
        public string Error { get; set; }

        public DownloadEvent DownloadEvent { get; set; }

        public DownloadAdapter(ILogger<DownloadAdapter> logger, IOptions<InstallOnlineSettings> options)
        {
            this.logger = logger;
            // The timeout comes from DownloadTimeoutMinutes and is fixed when the adapter is
            // built.
            this.httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(options.Value.DownloadTimeoutMinutes) };
            this.DownloadEvent = new DownloadEvent();
            this.Error = "";
        }

        /// <summary>
        /// Error-level messages also overwrite Error and are shown bold; an exception's message
        /// is appended after ": ".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            string msg = message ?? "";

            if (ex != null)
            {
                msg += ": " + ex.Message;
                // Only messages with an exception reach the logger; plain messages go to
                // subscribers alone.
                logger.LogError(ex, message);
            }

            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                Error = msg;
                format.IsBold = true;
            }

            DownloadEvent.TriggerEvent(new DoWorkState
            {
                LogEventType = logEventType,
                Message = msg,
                EventLogFormat = format
            });
        }

        /// <summary>
        /// Downloads url into destinationFile, replacing it, and reports progress every 10% when
        /// the server gives the length. On failure the partial file is deleted.
        /// </summary>
        public async Task<bool> DownloadFile(string url, string destinationFile)
        {
            LogEvent(LogEventType.Information, $"Downloading {url}");
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed rather than buffered in memory.
                using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    // A non-success status, such as "404 Not Found", returns before the target
                    // file is created, so an existing file at that path is left untouched.
                    if (!response.IsSuccessStatusCode)
                    {
                        LogEvent(LogEventType.Error, $"Failed to download {url}: {(int)response.StatusCode} {response.ReasonPhrase}");
                        return false;
                    }

                    // This is null when the server sends no Content-Length, and progress messages
                    // are then skipped.
                    long? total = response.Content.Headers.ContentLength;
                    long received = 0;
                    int reported = 0;
                    // 81920 bytes is the same as the default buffer size of Stream.CopyToAsync.
                    var buffer = new byte[81920];
                    // File.Create on the next line truncates any existing file, so an earlier
                    // download at that path is replaced.
                    using (Stream source = await response.Content.ReadAsStreamAsync())
                    using (FileStream target = File.Create(destinationFile))
                    {
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read);
                            received += read;
                            // Progress is counted in whole tenths. With a total of 1000, a read
                            // that reaches 350 bytes gives 3 and reports 30%, and one that reaches
                            // 700 gives 7 and reports 70%; 40% to 60% are never reported because
                            // one read crossed them. A null or zero total makes the test false.
                            if (total > 0 && received * 10 / total.Value > reported)
                            {
                                reported = (int)(received * 10 / total.Value);
                                LogEvent(LogEventType.Information, $"Downloaded {reported * 10}% ({received} of {total} bytes)");
                            }
                        }
                    }
                    // Also reached when the length is unknown; the size is then given only in this
                    // message.
                    LogEvent(LogEventType.Information, $"Downloaded {received} bytes to {destinationFile}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The error message is set before cleanup, so Error describes the download failure
                // even if deleting the partial file fails.
                LogEvent(LogEventType.Error, $"Failed to download {url}", ex);
                try
                {
                    // Deleting a file that does not exist does not throw. Any other delete failure
                    // is swallowed, so the result stays false.
                    File.Delete(destinationFile);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
    }
}
