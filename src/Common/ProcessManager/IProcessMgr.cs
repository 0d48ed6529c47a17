using TalviTo.SMI.Common.ProcessManager.Models;

namespace TalviTo.SMI.Common.ProcessManager
{
    /// <summary>
    /// Runs programs and PowerShell scripts; a timeout of -1 waits for ever.
    /// </summary>
    public interface IProcessMgr
    {
        Task<ProcessResult> ExecuteShellCommand(string command, string args, int timeoutMs);

        Task<ProcessResult> ExecutePowerShellScript(string scriptPath, string args, int timeoutMs, Action<string, string, OutputType>? output = null);
    }
}
