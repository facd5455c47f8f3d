/*
 * Sends the app's calls to the cloud API and turns each HTTP reply into a CloudApiClientResponse.
 * The base address is computed once in the constructor. Each verb method appends "/" plus the
 * endpoint, asks Auth for an id token, adds the tenant header when a tenant is selected, and sends
 * through the injected IHttpClient. The anonymous variants skip the token, and the blob upload
 * goes straight to the signed address with neither token nor tenant header. Failures are returned
 * rather than thrown; ThrowOnInvalidResponse turns a result into an exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Utilities;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;

namespace Syvelio.Cloud.Networking
{
    public class CloudApiClient : ICloudApiClient
    {
        private readonly ILocalPlayerSettingsService _localPlayerSettings;
        private readonly IHttpClient _httpClient;

        private readonly string _apiUrl;

        public ICloudAuthentication Auth { get; }
        
        public CloudApiClient(ICloudAuthentication auth, IPlatformSettings platformSettings, ICloudSettings cloudSettings, ILocalPlayerSettingsService localPlayerSettings, IHttpClient httpClient)
        {
            Auth = auth;
            _httpClient = httpClient;
            _localPlayerSettings = localPlayerSettings;
            // The base address is fixed here, so later changes to the settings do not reach this
            // client instance.
            _apiUrl = CloudUrlUtils.GetApiUrl(platformSettings, cloudSettings);
        }

        public async Task<CloudApiClientResponse<T>> Get<T>(string endpoint, CancellationToken cancellationToken)
        {
            // The endpoint is joined after a slash: "rooms" becomes base + "/rooms", while
            // "/rooms" would produce a double slash.
            using var request = new HttpRequestMessage(HttpMethod.Get, _apiUrl + $"/{endpoint}")
                .WithBearerToken(await GetIdToken(cancellationToken))
                .WithTenantIdIfSet(_localPlayerSettings);
            using var response = await _httpClient.SendAsync(request, cancellationToken);

            return await ParseResponse<T>(response);
        }

        /// <summary>
        /// Same as Get but without an Authorization header, so no credentials are requested from
        /// Auth; the tenant header is still added when one is set.
        /// </summary>
        public async Task<CloudApiClientResponse<T>> AnonymousGet<T>(string endpoint, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, _apiUrl + $"/{endpoint}")
                .WithTenantIdIfSet(_localPlayerSettings);
            using var response = await _httpClient.SendAsync(request, cancellationToken);

            return await ParseResponse<T>(response);
        }

        /// <summary>
        /// Adds limit, and continueToken when it is non-blank, as query parameters; pass the
        /// previous page's ContinueToken until HasMorePages is false.
        /// </summary>
        public async Task<CloudApiClientResponse<CloudApiPage<T>>> GetPage<T>(string endpoint, int limit, string? continueToken, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, _apiUrl + $"/{endpoint}")
                .WithBearerToken(await GetIdToken(cancellationToken))
                .WithTenantIdIfSet(_localPlayerSettings)
                .WithPaginationParams(limit, continueToken);
            using var response = await _httpClient.SendAsync(request, cancellationToken);

            return await ParseResponse<CloudApiPage<T>>(response);
        }

        public async Task<CloudApiClientResponse<TResponse>> Post<TRequest, TResponse>(string endpoint, TRequest payload, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _apiUrl + $"/{endpoint}")
                .WithJsonBody(payload)
                .WithBearerToken(await GetIdToken(cancellationToken))
                .WithTenantIdIfSet(_localPlayerSettings);
            using var response = await _httpClient.SendAsync(request, cancellationToken);

            return await ParseResponse<TResponse>(response);
        }
        /// <summary>
        /// Shorthand for a PUT whose reply has the same type as the body sent.
        /// </summary>
        public async Task<CloudApiClientResponse<T>> Put<T>(string endpoint, T payload, CancellationToken cancellationToken)
        {
            return await Put<T, T>(endpoint, payload, cancellationToken);
        }
        public async Task<CloudApiClientResponse<TResponse>> Put<TRequest, TResponse>(string endpoint, TRequest payload, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Put, _apiUrl + $"/{endpoint}")
                .WithJsonBody(payload)
                .WithBearerToken(await GetIdToken(cancellationToken))
                .WithTenantIdIfSet(_localPlayerSettings);
            using var response = await _httpClient.SendAsync(request, cancellationToken);

            return await ParseResponse<TResponse>(response);
        }

        public async Task<CloudApiClientResponse<T>> Delete<T>(string endpoint, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Delete, _apiUrl + $"/{endpoint}")
                .WithBearerToken(await GetIdToken(cancellationToken))
                .WithTenantIdIfSet(_localPlayerSettings);
            using var response = await _httpClient.SendAsync(request, cancellationToken);

            return await ParseResponse<T>(response);
        }

        /// <summary>
        /// PUTs the raw bytes to a pre-signed address as a block blob; the address is used as given
        /// rather than joined to the API base, and no token or tenant header is added.
        /// </summary>
        public async Task<CloudApiClientResponse<T>> AnonymousUploadToAzureBlobStorage<T>(string signedUrl, byte[] data, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Put, signedUrl)
                .WithAzureBlobType();
            request.Content = new ByteArrayContent(data);

            using var response = await _httpClient.SendAsync(request, cancellationToken);

            return await ParseResponse<T>(response);
        }

        /// <summary>
        /// This runs once per request, so every call asks Auth for credentials; the cast throws
        /// InvalidCastException if Auth returns another credential type.
        /// </summary>
        private async Task<string> GetIdToken(CancellationToken cancellationToken)
        {
            var credentials = (CloudCredentials)await Auth.GetCredentials(cancellationToken);
            return credentials.IdToken!;
        }

        /// <summary>
        /// Reads the whole body as text first, so an error message can include it and an empty
        /// success body can be told apart from one that needs deserializing.
        /// </summary>
        private static async Task<CloudApiClientResponse<T>> ParseResponse<T>(HttpResponseMessage response)
        {
            var responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                string? bridgeErrorCode;
                
                try
                {
                    // Only the bridgeErrorCode field is read; a body that is not JSON or lacks
                    // that field leaves the code null.
                    var errorResponseBody = await response.Content.ReadFromJsonAsync<ErrorResponseBody>();
                    bridgeErrorCode = errorResponseBody?.CloudErrorCode;
                }
                catch
                {
                    // NOTE: Should not fail, but in case any do, at least it should still return a standardized error response
                    bridgeErrorCode = null;
                }

                // The status code, success flag and raw body are folded into the message that
                // ThrowOnInvalidResponse later reports.
                return CloudApiClientResponse<T>.CreateError((int)response.StatusCode,
                    $"Request did finish correctly. " +
                    $"\nResult: '{response.IsSuccessStatusCode}'." +
                    $"\nStatus code: '{response.StatusCode}'." +
                    $"\nMessage: '{responseBody}'.",
                    bridgeErrorCode);
            }

            // A success with an empty or whitespace body, such as a 204, leaves Data at its
            // default; for a reference type that is null, which ThrowOnInvalidResponse rejects.
            if (string.IsNullOrWhiteSpace(responseBody))
            {
                return CloudApiClientResponse<T>.CreateSuccess((int)response.StatusCode);
            }

            var data = await response.Content.ReadFromJsonAsync<T>();
            return CloudApiClientResponse<T>.CreateSuccess((int)response.StatusCode, data!);
        }
    }
    
    /// <summary>
    /// Result of one request: StatusCode is always set, and Succeeded decides whether Data or
    /// ErrorMessage and CloudErrorCode carry meaning.
    /// </summary>
    public class CloudApiClientResponse<T>
    {
        public int StatusCode;
        public bool Succeeded;
        public T? Data;
        public string? ErrorMessage;

        [System.Text.Json.Serialization.JsonPropertyName("bridgeErrorCode")]
        public string? CloudErrorCode;

        public static CloudApiClientResponse<T> CreateSuccess(int statusCode, T data)
        {
            return new CloudApiClientResponse<T>
            {
                StatusCode = statusCode,
                Succeeded = true,
                Data = data
            };
        }

        public static CloudApiClientResponse<T> CreateSuccess(int statusCode)
        {
            return new CloudApiClientResponse<T>
            {
                StatusCode = statusCode,
                Succeeded = true
            };
        }

        /// <summary>
        /// bridgeErrorCode is the server's code read by ParseResponse, or null when the body had
        /// none.
        /// </summary>
        public static CloudApiClientResponse<T> CreateError(int statusCode, string errorMessage, string? bridgeErrorCode)
        {
            return new CloudApiClientResponse<T>
            {
                StatusCode = statusCode,
                Succeeded = false,
                ErrorMessage = errorMessage,
                CloudErrorCode = bridgeErrorCode,
            };
        }
        
        /// <summary>
        /// The attribute lets the compiler treat Data as non-null after this returns, which holds
        /// because every failed or data-less result throws.
        /// </summary>
        [MemberNotNull(nameof(Data))]
        public void ThrowOnInvalidResponse(string? errorMessage = null)
        {
            if (!Succeeded)
            {
                // When the server sent an error code, it is passed to CloudErrorCodeException;
                // otherwise a plain CloudException is thrown. Both messages read "<errorMessage or
                // Failed to get T> : <ErrorMessage>".
                if (CloudErrorCode != null)
                {
                    throw new Models.Base.CloudErrorCodeException(CloudErrorCode, $"{errorMessage ?? $"Failed to get {typeof(T)}"} : {ErrorMessage}");
                }

                throw new Models.Base.CloudException($"{errorMessage ?? $"Failed to get {typeof(T)}"} : {ErrorMessage}");
            }

            // Reached only on success; an empty-body success leaves a reference-typed Data null,
            // so it throws here.
            if (Data == null)
            {
                throw new Models.Base.CloudException("Unexpected response");
            }
        }
    }
    /// <summary>
    /// Reads only the error code from a failed reply; any other fields in the body are ignored.
    /// </summary>
    public class ErrorResponseBody
    {

        [System.Text.Json.Serialization.JsonPropertyName("bridgeErrorCode")]
        public string? CloudErrorCode { get; set; }
    }
}
