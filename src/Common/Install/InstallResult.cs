/*
 * Carries whether an install succeeded and, when it did not, why it failed.
 */
namespace TalviTo.SMI.Common.Install
{
    public class InstallResult
    {
        public bool Result { get; set; }
        public string FailureReason { get; set; } = "";
    }
}
