/*
 * Declares the generic HTTP layer that the endpoint interfaces build on: typed GET, paged GET,
 * POST, PUT and DELETE against endpoint paths, plus an anonymous GET and an anonymous blob upload
 * to a signed URL. Every call returns a CloudApiClientResponse of the expected type, and Auth
 * exposes the authentication object the client holds.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Text.Json;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models;

namespace Syvelio.Cloud.Networking;

public interface ICloudApiClient
{
    public ICloudAuthentication Auth { get; }
    public Task<CloudApiClientResponse<T>> Get<T>(string endpoint, CancellationToken cancellationToken);
    public Task<CloudApiClientResponse<T>> AnonymousGet<T>(string endpoint, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the endpoint GetPage declarations, continueToken is not declared nullable here and
    /// has no default, so callers must pass it explicitly.
    /// </summary>
    public Task<CloudApiClientResponse<CloudApiPage<T>>> GetPage<T>(string endpoint, int limit, string continueToken, CancellationToken cancellationToken);

    public Task<CloudApiClientResponse<TResponse>> Post<TRequest, TResponse>(string endpoint, TRequest payload, CancellationToken cancellationToken);
    
    /// <summary>
    /// This overload sends and receives the same type T; the two-type overload below lets the
    /// request and response types differ.
    /// </summary>
    Task<CloudApiClientResponse<T>> Put<T>(string endpoint, T payload, CancellationToken cancellationToken);
    
    Task<CloudApiClientResponse<TResponse>> Put<TRequest, TResponse>(string endpoint, TRequest payload,
        CancellationToken cancellationToken);

    public Task<CloudApiClientResponse<T>> Delete<T>(string endpoint, CancellationToken cancellationToken);
    
    /// <summary>
    /// This method uploads large blob basis blob 
    /// </summary>
    /// <param name="signedUrl">Azure signed URL</param>
    /// <param name="data">Binary data to upload</param>
    /// <param name="cancellationToken">CancellationToken</param>
    /// <returns>Returns CloudApiClientResponse with Azure Blob upload headers</returns>
    Task<CloudApiClientResponse<T>> AnonymousUploadToAzureBlobStorage<T>(string signedUrl, byte[] data, CancellationToken cancellationToken);
}
