/*
 * Carries the overall reachability verdict, a summary error and each URL's own result.
 */
namespace TalviTo.SMI.Common.NetworkManagement
{
    public class UrlCheckResponse
    {
        public bool Result { get; set; }
        public string Error { get; set; } = "";
        public List<UrlCheckResult> UrlCheckResults { get; set; } = new List<UrlCheckResult>();
    }
}
