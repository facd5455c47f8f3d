/*
 * Sends the app's HTTP calls to the cloud API. Each authenticated verb first awaits a device
 * access token from Auth, then builds a request to the API base URL plus the endpoint path. It
 * adds the token header and, for every verb except Delete, the organization header from local
 * player settings, sends the request through the injected IHttpClient and hands the response to
 * ParseResponse. ParseResponse turns every HTTP status into an error or success response instead
 * of throwing, while exceptions from sending still propagate. The request and response are
 * disposed when each method returns.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Json;
using System.Text.Json;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Utilities;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;

namespace Syvelio.CloudV2.Networking;

public class CloudApiClient : ICloudApiClient
{
    public ICloudAuthentication Auth { get; }

    /// <summary>
    /// Consulted on every request except Delete and the anonymous calls, to decide whether to add
    /// the organization header.
    /// </summary>
    private ILocalPlayerSettingsService _localPlayerSettings;
    private IHttpClient _client;
    /// <summary>
    /// The base URL is computed once in the constructor, so later settings changes do not affect a
    /// client that already exists.
    /// </summary>
    private readonly string _apiUrl;

    public CloudApiClient(ICloudAuthentication auth, IPlatformSettings platformSettings, ICloudSettings cloudSettings,
        ILocalPlayerSettingsService localPlayerSettings, IHttpClient httpClient)
    {
        _localPlayerSettings = localPlayerSettings;
        _client = httpClient;
        Auth = auth;
        _apiUrl = CloudUrlUtils.GetApiUrl(platformSettings, cloudSettings);
    }

    public async Task<CloudApiClientResponse<T>> Get<T>(string endpoint, CancellationToken cancellationToken)
    {
        // The token comes from casting Auth's credentials to device credentials, so any other
        // credential type throws InvalidCastException before anything is sent.
        string deviceAccessToken = await GetDeviceAccessToken(cancellationToken);

        using HttpRequestMessage request = (
                new HttpRequestMessage(HttpMethod.Get, $"{_apiUrl}/{endpoint}")
                    .WithDeviceAccessToken(deviceAccessToken)
                    .WithOrganizationIdIfSet(_localPlayerSettings)
            );

        using HttpResponseMessage response = await _client.SendAsync(request, cancellationToken);

        return await ParseResponse<T>(response);
    }

    /// <summary>
    /// Sends a bare GET with no token or organization header.
    /// </summary>
    public async Task<CloudApiClientResponse<T>> AnonymousGet<T>(string endpoint, CancellationToken cancellationToken)
    {
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{_apiUrl}/{endpoint}");
        using HttpResponseMessage response = await _client.SendAsync(request, cancellationToken);

        return await ParseResponse<T>(response);
    }

    /// <summary>
    /// Works like Get, but also adds limit and continueToken through WithPaginationParams and
    /// parses the body as a CloudApiPage of T.
    /// </summary>
    public async Task<CloudApiClientResponse<CloudApiPage<T>>> GetPage<T>(string endpoint, int limit,
        string continueToken, CancellationToken cancellationToken)
    {
        string deviceAccessToken = await GetDeviceAccessToken(cancellationToken);

        using HttpRequestMessage request = (
                new HttpRequestMessage(HttpMethod.Get, $"{_apiUrl}/{endpoint}")
                    .WithDeviceAccessToken(deviceAccessToken)
                    .WithOrganizationIdIfSet(_localPlayerSettings)
                    .WithPaginationParams(limit, continueToken)
            );

        using HttpResponseMessage response = await _client.SendAsync(request, cancellationToken);

        return await ParseResponse<CloudApiPage<T>>(response);
    }

    /// <summary>
    /// With endpoint 'analytics/event', the POST goes to the base URL followed by
    /// '/analytics/event', and the JSON-serialized payload is the body.
    /// </summary>
    public async Task<CloudApiClientResponse<TResponse>> Post<TRequest, TResponse>(string endpoint, TRequest payload,
        CancellationToken cancellationToken)
    {
        string deviceAccessToken = await GetDeviceAccessToken(cancellationToken);

        using HttpRequestMessage request = (
                new HttpRequestMessage(HttpMethod.Post, $"{_apiUrl}/{endpoint}")
                    .WithDeviceAccessToken(deviceAccessToken)
                    .WithOrganizationIdIfSet(_localPlayerSettings)
                    .WithJsonBody(payload)
            );

        using HttpResponseMessage response = await _client.SendAsync(request, cancellationToken);

        return await ParseResponse<TResponse>(response);
    }

    /// <summary>
    /// Single-type form: the payload type is also the type that the response body is parsed into.
    /// </summary>
    public async Task<CloudApiClientResponse<T>> Put<T>(string endpoint, T payload, CancellationToken cancellationToken)
        => await Put<T, T>(endpoint, payload, cancellationToken);

    public async Task<CloudApiClientResponse<TResponse>> Put<TRequest, TResponse>(string endpoint, TRequest payload,
        CancellationToken cancellationToken)
    {
        string deviceAccessToken = await GetDeviceAccessToken(cancellationToken);

        using HttpRequestMessage request = (
                new HttpRequestMessage(HttpMethod.Put, $"{_apiUrl}/{endpoint}")
                    .WithDeviceAccessToken(deviceAccessToken)
                    .WithOrganizationIdIfSet(_localPlayerSettings)
                    .WithJsonBody(payload)
            );

        using HttpResponseMessage response = await _client.SendAsync(request, cancellationToken);

        return await ParseResponse<TResponse>(response);
    }

    /// <summary>
    /// Unlike the other authenticated verbs, it adds only the token header, never the organization
    /// header, and sends no body.
    /// </summary>
    public async Task<CloudApiClientResponse<T>> Delete<T>(string endpoint, CancellationToken cancellationToken)
    {
        string deviceAccessToken = await GetDeviceAccessToken(cancellationToken);

        using HttpRequestMessage request = (
                new HttpRequestMessage(HttpMethod.Delete, $"{_apiUrl}/{endpoint}")
                    .WithDeviceAccessToken(deviceAccessToken)
            );

        using HttpResponseMessage response = await _client.SendAsync(request, cancellationToken);
        return await ParseResponse<T>(response);
    }

    /// <summary>
    /// Completes without sending anything. signedUrl, data and the token are unused, and a
    /// default-constructed response is returned.
    /// </summary>
    public async Task<CloudApiClientResponse<T>> AnonymousUploadToAzureBlobStorage<T>(string signedUrl, byte[] data,
        CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
        return new CloudApiClientResponse<T>();
    }

    /* Helpers */

    private async Task<string> GetDeviceAccessToken(CancellationToken cancellationToken)
        => ((Syvelio.CloudV2.Auth.DeviceCredentials)await Auth.GetCredentials(cancellationToken)).AccessToken;

    /// <summary>
    /// Reads the whole body as text first so that it can be quoted in an error message. For
    /// example, a 404 whose body is 'oops' gives an error with code 404, a message that quotes
    /// 'oops', and a null cloud error code.
    /// </summary>
    private static async Task<CloudApiClientResponse<T>> ParseResponse<T>(HttpResponseMessage response)
    {
        string responseBody = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            string cloudErrorCode;
            try
            {
                // Any exception while reading the error body, such as invalid JSON, leaves the
                // code null. A JSON null body also gives null through the null-conditional.
                cloudErrorCode = (await response.Content.ReadFromJsonAsync<ErrorResponseBody>())?.CloudErrorCode;
            }
            catch (Exception)
            {
                cloudErrorCode = null;
            }

            return CloudApiClientResponse<T>.CreateError((int)response.StatusCode,
                $"Request did finish correctly. " +
                $"\nResult: '{response.IsSuccessStatusCode}'." +
                $"\nStatus code: '{response.StatusCode}'." +
                $"\nMessage: '{responseBody}'.", cloudErrorCode);
        }

        // A 204, or any success whose body is empty or only whitespace, returns just the status
        // code, because deserializing empty text as JSON would throw.
        if (string.IsNullOrWhiteSpace(responseBody))
        {
            return CloudApiClientResponse<T>.CreateSuccess((int)response.StatusCode);
        }

        // Deserialization errors here are not caught, so a success status with malformed JSON
        // throws to the caller.
        return CloudApiClientResponse<T>.CreateSuccess(
            (int)response.StatusCode,
            await response.Content.ReadFromJsonAsync<T>()
        );
    }
}
