/*
 * Contract to close Chrome, clear its cache and open it asynchronously, each reporting success as
 * a bool.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter
{
    public interface IChromePathFinderAdapter
    {
        string Error { get; set; }
        ChromeEvent ChromeEvent { get; set; }

        Task<bool> CloseChrome(bool force);
        Task<bool> ClearChromeCache();
        Task<bool> OpenChrome(string url);
    }
}
