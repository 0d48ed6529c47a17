/*
 * Runs an external program with no window and redirected streams, gathering the lines of both
 * streams into one text and passing each line to an optional callback. ExecuteShellCommand and
 * ExecutePowerShellScript both lead into Execute. The PowerShell path builds a powershell.exe
 * command line and tags each line with the script's file name. Start failures and timeouts come
 * back as Completed false with ExitCode -1 and an explaining Output, not as exceptions.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Logging;
using TalviTo.SMI.Common.ProcessManager.Models;

namespace TalviTo.SMI.Common.ProcessManager
{
    public class ProcessMgr : IProcessMgr
    {
        /// <summary>
        /// How long the output streams are given to close once the process has ended; a child the
        /// process left running may hold them open.
        /// </summary>
        private const int OutputDrainMs = 2000;

        private readonly ILogger<ProcessMgr> _logger;

        public ProcessMgr(ILogger<ProcessMgr> logger)
        {
            _logger = logger;
        }

        public Task<ProcessResult> ExecuteShellCommand(string command, string args, int timeoutMs)
        {
            return Execute(command, args, timeoutMs, null);
        }

        public Task<ProcessResult> ExecutePowerShellScript(string scriptPath, string args, int timeoutMs, Action<string, string, OutputType>? output = null)
        {
            var scriptName = Path.GetFileName(scriptPath);
            // The script path is quoted so spaces in it survive, while args are appended
            // unchanged. -NoProfile and -ExecutionPolicy Bypass keep user profiles and execution
            // policy from affecting the run.
            var psArgs = $"-NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\" {args}";
            // Adapts the two-argument line callback to the caller's three-argument one. Without a
            // caller callback, each line is still collected but passed on nowhere.
            return Execute("powershell.exe", psArgs, timeoutMs, (line, type) => output?.Invoke(line, scriptName, type));
        }

        /// <summary>
        /// Runs the program, collecting stdout and stderr lines in arrival order into Output and
        /// handing each line to onLine. A timeout ends the process and fails the result.
        /// </summary>
        private async Task<ProcessResult> Execute(string fileName, string arguments, int timeoutMs, Action<string, OutputType>? onLine)
        {
            var output = new StringBuilder();
            // Each of these completes when its stream reports end of data, which lets Execute wait
            // for the last lines after the process exits.
            var stdoutClosed = new TaskCompletionSource<bool>();
            var stderrClosed = new TaskCompletionSource<bool>();

            void OnData(string? line, OutputType type, TaskCompletionSource<bool> closed)
            {
                // A null line is how Process signals that the stream has closed, so it is not
                // added to the output.
                if (line == null)
                {
                    closed.TrySetResult(true);
                    return;
                }
                // Stdout and stderr events can fire on different threads at once, so appends are
                // locked to keep lines whole.
                lock (output)
                {
                    output.AppendLine(line);
                }
                // The callback runs outside the lock and may be called from both streams
                // concurrently.
                onLine?.Invoke(line, type);
            }

            using (var process = new Process())
            {
                // Redirection requires UseShellExecute false, and CreateNoWindow keeps console
                // programs from opening a window.
                process.StartInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                process.OutputDataReceived += (s, e) => OnData(e.Data, OutputType.Information, stdoutClosed);
                process.ErrorDataReceived += (s, e) => OnData(e.Data, OutputType.Error, stderrClosed);

                _logger.LogInformation("Executing {FileName} {Arguments}", fileName, arguments);
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unable to start {FileName}", fileName);
                    // A missing program or bad path ends here with ExitCode -1 and the exception
                    // message as Output; no reading has begun.
                    return new ProcessResult { Completed = false, ExitCode = -1, Output = ex.Message };
                }
                // Reading can start only after Start, and the handlers were attached beforehand,
                // so no line is missed.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // WaitForExit blocks, so it runs on a pool thread; a timeout of -1 waits until the
                // process exits.
                bool exited = await Task.Run(() => process.WaitForExit(timeoutMs)).ConfigureAwait(false);
                if (!exited)
                {
                    try
                    {
                        // Kill ends only this process and not its children. The short wait lets
                        // the exit be observed before output is collected.
                        process.Kill();
                        process.WaitForExit(OutputDrainMs);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Unable to end {FileName}", fileName);
                    }
                }
                // Waits at most OutputDrainMs for both streams to close, then takes whatever was
                // collected, so a lingering child cannot hang the call.
                await Task.WhenAny(Task.WhenAll(stdoutClosed.Task, stderrClosed.Task), Task.Delay(OutputDrainMs)).ConfigureAwait(false);

                string text;
                lock (output)
                {
                    // Trim drops the final newline left by AppendLine, along with any surrounding
                    // whitespace.
                    text = output.ToString().Trim();
                }

                if (!exited)
                {
                    // For a PowerShell script this names powershell.exe, not the script. For
                    // example, it reads "powershell.exe timed out after 60000 ms and was ended.",
                    // followed by any collected output.
                    var message = $"{Path.GetFileName(fileName)} timed out after {timeoutMs} ms and was ended.";
                    _logger.LogError(message);
                    return new ProcessResult
                    {
                        Completed = false,
                        ExitCode = -1,
                        Output = text.Length == 0 ? message : message + System.Environment.NewLine + text,
                    };
                }

                _logger.LogInformation("{FileName} exited with code {ExitCode}", fileName, process.ExitCode);
                // Completed true only means the process exited; the caller judges success from
                // ExitCode.
                return new ProcessResult { Completed = true, ExitCode = process.ExitCode, Output = text };
            }
        }
    }
}
