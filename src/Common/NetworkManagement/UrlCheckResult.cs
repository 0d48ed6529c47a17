/*
 * Records one URL's outcome: its address, whether it answered and, if not, why.
 */
namespace TalviTo.SMI.Common.NetworkManagement
{
    public class UrlCheckResult
    {
        public string Url { get; set; } = "";
        public bool IsReachable { get; set; }
        public string ErrorCategory { get; set; } = "";
    }
}
