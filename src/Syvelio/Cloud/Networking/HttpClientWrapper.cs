/*
 * Puts an HttpClient behind the IHttpClient interface that CloudApiClient sends through,
 * forwarding each request and cancellation token unchanged.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Syvelio.Cloud.Networking
{
    public class HttpClientWrapper : IHttpClient
    {
        private HttpClient _httpClient;

        public HttpClientWrapper(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return _httpClient.SendAsync(request, cancellationToken);
        }
    }
}
