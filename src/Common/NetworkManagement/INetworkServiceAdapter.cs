/*
 * Contract for checking that the online update URLs for a version are reachable.
 */
namespace TalviTo.SMI.Common.NetworkManagement
{
    public interface INetworkServiceAdapter
    {
        Task<UrlCheckResponse> CheckUrlsAsync(string version);
    }
}
