/*
 * Carries whether a run finished, its exit code and its combined output.
 */
namespace TalviTo.SMI.Common.ProcessManager.Models
{
    public class ProcessResult
    {
        public bool Completed { get; set; }
        public int ExitCode { get; set; }
        public string Output { get; set; } = "";
    }
}
