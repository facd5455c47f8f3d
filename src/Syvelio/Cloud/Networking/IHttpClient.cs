/*
 * Single-method abstraction for sending an HttpRequestMessage, with the same shape as
 * HttpClient.SendAsync, including its cancellation token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Syvelio.Cloud.Networking;

public interface IHttpClient
{
    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken);
}
