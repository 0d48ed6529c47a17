/*
 * Contract for downloading one file from a URL to a local path. A false result from DownloadFile
 * leaves the reason in Error, which callers then read.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall
{
    public interface IDownloadAdapter
    {
        string Error { get; set; }
        DownloadEvent DownloadEvent { get; set; }

        Task<bool> DownloadFile(string url, string destinationFile);
    }
}
