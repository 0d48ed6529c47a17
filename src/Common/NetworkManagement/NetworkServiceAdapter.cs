/*
 * Checks in parallel that each configured online update URL, filled in with a version, answers
 * with a 2xx status, and sums the outcome up in a UrlCheckResponse. CheckUrlsAsync fans out to
 * CheckUrl. CheckUrl catches its own exceptions, so HTTP statuses and exceptions alike end up in a
 * per-URL UrlCheckResult, with exceptions sorted into short categories by Categorize. One
 * HttpClient built from the settings serves every request, and the configured timeout applies to
 * each request separately.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net;
using System.Net.Sockets;

namespace TalviTo.SMI.Common.NetworkManagement
{
    public class NetworkServiceAdapter : INetworkServiceAdapter
    {
        private readonly ILogger<NetworkServiceAdapter> logger;
        private readonly NetworkManagementSettings settings;
        private readonly HttpClient httpClient;

        public NetworkServiceAdapter(ILogger<NetworkServiceAdapter> logger, IOptions<NetworkManagementSettings> options)
        {
            this.logger = logger;
            this.settings = options.Value;
            // The timeout is fixed at construction, so a later change to UrlCheckTimeoutSeconds
            // does not reach this instance.
            this.httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(settings.UrlCheckTimeoutSeconds) };
        }

        /// <summary>
        /// Checks every configured update URL (with {0} replaced by version) at once; Result is
        /// true when all are reachable, or when none is configured.
        /// </summary>
        public async Task<UrlCheckResponse> CheckUrlsAsync(string version)
        {
            var response = new UrlCheckResponse();
            // Results keep the order of UpdateUrls, because Task.WhenAll returns them in input
            // order rather than completion order.
            UrlCheckResult[] results = await Task.WhenAll(settings.UpdateUrls.Select(url => CheckUrl(url, version)));
            response.UrlCheckResults = results.ToList();

            int unreachable = results.Count(r => !r.IsReachable);
            response.Result = unreachable == 0;
            if (!response.Result)
            {
                // For example, with three URLs of which one fails, Error reads "1 of 3 online
                // update URLs are unreachable."
                response.Error = $"{unreachable} of {results.Length} online update URLs are unreachable.";
            }
            return response;
        }

        /// <summary>
        /// A HEAD request, or a GET of the headers only when the server does not allow HEAD.
        /// </summary>
        private async Task<UrlCheckResult> CheckUrl(string urlFormat, string version)
        {
            // Url starts as the raw template, so a template that string.Format cannot fill still
            // shows up in the result and in the log.
            var result = new UrlCheckResult { Url = urlFormat };
            try
            {
                // A template with a placeholder other than {0}, such as {1}, throws
                // FormatException here and is reported as InvalidUrl.
                string url = result.Url = string.Format(urlFormat, version);
                HttpStatusCode status;
                // Only the headers are awaited and the response is disposed at once, so no body is
                // downloaded.
                using (var head = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, url), HttpCompletionOption.ResponseHeadersRead))
                {
                    status = head.StatusCode;
                }
                // A server that rejects HEAD with 405 or 501 gets a second try with GET, again
                // reading headers only; the GET status replaces the HEAD status.
                if (status == HttpStatusCode.MethodNotAllowed || status == HttpStatusCode.NotImplemented)
                {
                    using (var get = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        status = get.StatusCode;
                    }
                }
                // Only 2xx counts as reachable: 204 passes, while 404 gives ErrorCategory
                // "NotFound (404)".
                result.IsReachable = (int)status >= 200 && (int)status < 300;
                if (!result.IsReachable)
                {
                    result.ErrorCategory = $"{status} ({(int)status})";
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "URL check {Url}", result.Url);
                result.ErrorCategory = Categorize(ex);
            }
            return result;
        }

        /// <summary>
        /// Maps an exception to a short category; the first rule that matches wins.
        /// </summary>
        private static string Categorize(Exception ex)
        {
            // HttpClient's own timeout surfaces as TaskCanceledException, so that case is checked
            // first.
            if (ex is TaskCanceledException)
            {
                return "Timeout";
            }
            if (ex is UriFormatException || ex is InvalidOperationException || ex is FormatException)
            {
                return "InvalidUrl";
            }
            // Walks the exception and then its inner chain, since socket and web errors can arrive
            // wrapped. A WebException with any other status lets the search go on.
            for (Exception? inner = ex; inner != null; inner = inner.InnerException)
            {
                if (inner is WebException webException)
                {
                    switch (webException.Status)
                    {
                        case WebExceptionStatus.ConnectFailure:
                            return "ConnectionFailure";
                        case WebExceptionStatus.NameResolutionFailure:
                            return "NameResolutionFailure";
                        case WebExceptionStatus.Timeout:
                            return "Timeout";
                    }
                }
                if (inner is SocketException socketException)
                {
                    // HostNotFound and NoData mean the name lookup failed; every other socket
                    // error counts as a failed connection.
                    return socketException.SocketErrorCode == SocketError.HostNotFound || socketException.SocketErrorCode == SocketError.NoData
                        ? "NameResolutionFailure"
                        : "ConnectionFailure";
                }
            }
            // Whatever is left is a connection failure for HttpRequestException, and otherwise the
            // exception's type name, such as IOException.
            return ex is HttpRequestException ? "ConnectionFailure" : ex.GetType().Name;
        }
    }
}
