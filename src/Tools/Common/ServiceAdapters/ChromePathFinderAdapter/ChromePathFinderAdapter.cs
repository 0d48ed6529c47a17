/*
 * Finds, closes and starts the Chrome browser and clears its cache. Each public operation runs on
 * a thread-pool task, catches its exceptions and returns false instead of throwing. Every outcome
 * is reported through LogEvent, which raises ChromeEvent and keeps the latest error text in Error.
 * Browser processes are recognised by ChromeSettings.ProcessName. The executable comes from the
 * App Paths registry key, with ChromeSettings.ChromePath as the fallback. Process objects gathered
 * while closing are disposed by the code that gathered them.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter
{
    public class ChromePathFinderAdapter : IChromePathFinderAdapter
    {
        /// <summary>
        /// GetChromePath reads this key under HKEY_LOCAL_MACHINE and uses its default value.
        /// </summary>
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";

        /// <summary>
        /// How long the browser gets to close its windows before it is killed.
        /// </summary>
        private const int CloseTimeoutMs = 5000;

        private readonly ChromeSettings settings;

        private readonly ILogger<ChromePathFinderAdapter> logger;

        /// <summary>
        /// Holds the text of the last Error-level event; later successful operations do not reset
        /// it.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// TriggerEvent is called once per LogEvent call. The public methods call it from their
        /// thread-pool task, so handlers run off the caller's thread.
        /// </summary>
        public ChromeEvent ChromeEvent { get; set; }

        public ChromePathFinderAdapter(ILogger<ChromePathFinderAdapter> logger, IOptions<ChromeSettings> options)
        {
            this.logger = logger;
            this.settings = options.Value;
            this.ChromeEvent = new ChromeEvent();
            this.Error = "";
        }

        /// <summary>
        /// Error-level messages also overwrite Error and are shown bold; an exception's message is
        /// appended after ": ".
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message, Exception ex = null)
        {
            // A null message becomes empty so the exception text can still be appended. For
            // example, "Failed to close browser" with an exception message "Access denied" gives
            // "Failed to close browser: Access denied".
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

            ChromeEvent.TriggerEvent(doWorkState);
        }

        /// <summary>
        /// The path registered under App Paths when that file exists, else ChromeSettings.ChromePath.
        /// </summary>
        private string GetChromePath()
        {
            // OpenSubKey returns null for a missing key, and the null-conditional below turns that
            // into the fallback.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppPathsKey))
            {
                // The registered path may be quoted, so the quotes are trimmed before the
                // existence check. An entry that names a deleted file also falls back.
                string registered = (key?.GetValue("") as string)?.Trim('"');
                if (!string.IsNullOrEmpty(registered) && File.Exists(registered))
                {
                    return registered;
                }
            }

            return settings.ChromePath;
        }

        /// <summary>
        /// Processes that are not the browser are disposed at once. The caller owns every returned
        /// Process and must dispose it.
        /// </summary>
        private List<Process> GetChromeProcesses()
        {
            var browsers = new List<Process>();
            foreach (var process in Process.GetProcesses())
            {
                if (IsChrome(process))
                {
                    browsers.Add(process);
                }
                else
                {
                    process.Dispose();
                }
            }

            return browsers;
        }

        private bool IsChrome(Process process)
        {
            try
            {
                // HasExited throws for a process this account may not query, and the catch turns
                // that into false.
                if (process.HasExited)
                {
                    return false;
                }

                // Mono names a process by its executable's full path, so only its file name is
                // compared.
                return string.Equals(Path.GetFileNameWithoutExtension(process.ProcessName), settings.ProcessName, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // The process ended or is not ours to inspect.
                return false;
            }
        }

        /// <summary>
        /// Asks every browser process to close its window, then kills those still running after
        /// CloseTimeoutMs; with force they are killed at once. True when none remain.
        /// </summary>
        public Task<bool> CloseChrome(bool force)
        {
            return Task.Run(() =>
            {
                LogEvent(LogEventType.Information, "Closing browser");
                // It is declared outside the try so that finally can dispose the list on every
                // path, including the early return and the outer catch.
                List<Process> browsers = null;
                try
                {
                    browsers = GetChromeProcesses();
                    if (browsers.Count == 0)
                    {
                        LogEvent(LogEventType.Information, "Browser is not running");
                        return true;
                    }

                    // With force the wait is skipped, and the kill loop below ends every process
                    // at once.
                    if (!force)
                    {
                        foreach (var browser in browsers)
                        {
                            // Only the browser's main process has a window; its other processes
                            // end with it.
                            browser.CloseMainWindow();
                        }

                        // One stopwatch spans all the waits, so the whole grace period stays
                        // CloseTimeoutMs. For example, if the first process takes 3200 ms, the
                        // rest share the remaining 1800 ms. Once the budget is spent, each wait
                        // gets 0 and only checks.
                        var closeWatch = Stopwatch.StartNew();
                        foreach (var browser in browsers)
                        {
                            browser.WaitForExit((int)Math.Max(0, CloseTimeoutMs - closeWatch.ElapsedMilliseconds));
                        }
                    }

                    // HasExited is read as the loop runs, so a process that exited meanwhile is
                    // skipped rather than killed.
                    foreach (var browser in browsers.Where(b => !b.HasExited))
                    {
                        LogEvent(LogEventType.Warning, $"Ending browser process {browser.Id}");
                        try
                        {
                            browser.Kill();
                            // It waits so that the recount below does not still list a process
                            // that is shutting down.
                            browser.WaitForExit(CloseTimeoutMs);
                        }
                        catch (Exception ex)
                        {
                            // It may have ended by itself meanwhile; the check below decides.
                            logger.LogWarning(ex, "Kill browser process {Id}", browser.Id);
                        }
                    }

                    // A browser that is not this process's child can stay listed a moment after it
                    // ended (under Mono WaitForExit does not wait for it): it gets CloseTimeoutMs.
                    var remaining = GetChromeProcesses();
                    var endWatch = Stopwatch.StartNew();
                    // This polls every 100 ms until the list is empty or CloseTimeoutMs has
                    // passed, so it adds at most about five seconds.
                    while (remaining.Count > 0 && endWatch.ElapsedMilliseconds < CloseTimeoutMs)
                    {
                        // Each poll returns new Process objects, so the previous ones are disposed
                        // before the list is fetched again.
                        remaining.ForEach(p => p.Dispose());
                        Thread.Sleep(100);
                        remaining = GetChromeProcesses();
                    }

                    // The count is taken before disposal so the error message can report it.
                    int count = remaining.Count;
                    remaining.ForEach(p => p.Dispose());
                    if (count > 0)
                    {
                        LogEvent(LogEventType.Error, $"Failed to close browser: {count} {settings.ProcessName} process(es) still running");
                        return false;
                    }

                    LogEvent(LogEventType.Information, "Browser closed");
                    return true;
                }
                catch (Exception ex)
                {
                    LogEvent(LogEventType.Error, "Failed to close browser", ex);
                    return false;
                }
                finally
                {
                    browsers?.ForEach(p => p.Dispose());
                }
            });
        }

        /// <summary>
        /// Deletes the contents of the cache folder; a missing folder counts as cleared.
        /// </summary>
        public Task<bool> ClearChromeCache()
        {
            return Task.Run(() =>
            {
                // The path is expanded before the try so the catch can name the folder.
                // %LOCALAPPDATA% belongs to the account running this code, so that account's cache
                // is the one cleared.
                string cacheDirectory = System.Environment.ExpandEnvironmentVariables(settings.CacheDirectory);
                try
                {
                    var cache = new DirectoryInfo(cacheDirectory);
                    if (!cache.Exists)
                    {
                        LogEvent(LogEventType.Information, $"Browser cache not found at {cacheDirectory}");
                        return true;
                    }

                    LogEvent(LogEventType.Information, $"Clearing browser cache {cacheDirectory}");
                    // Only the contents are deleted and the folder itself is kept. The first
                    // failed delete stops the rest and returns false, which can leave the cache
                    // partly cleared.
                    foreach (var file in cache.GetFiles())
                    {
                        file.Delete();
                    }
                    foreach (var directory in cache.GetDirectories())
                    {
                        // A recursive delete removes each subfolder together with its files.
                        directory.Delete(true);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    LogEvent(LogEventType.Error, $"Failed to clear browser cache {cacheDirectory}", ex);
                    return false;
                }
            });
        }

        public Task<bool> OpenChrome(string url)
        {
            return Task.Run(() =>
            {
                try
                {
                    string chrome = GetChromePath();
                    LogEvent(LogEventType.Information, $"Opening {url} in {chrome}");
                    // The URL is quoted so that spaces in it reach the browser as one argument.
                    // Disposing the returned Process only releases the handle and leaves the
                    // browser running. True means the process started, not that the page loaded.
                    using (Process.Start(new ProcessStartInfo(chrome, $"\"{url}\"") { UseShellExecute = false }))
                    {
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    LogEvent(LogEventType.Error, $"Failed to open browser at {url}", ex);
                    return false;
                }
            });
        }
    }
}
