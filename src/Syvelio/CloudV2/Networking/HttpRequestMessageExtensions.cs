using Syvelio.Settings.Player;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Syvelio.CloudV2.Networking;

/// <summary>
/// Fluent helpers. Each one changes the given request and returns the same instance, so calls can
/// be chained.
/// </summary>
public static class HttpRequestMessageExtensions
{
    public static HttpRequestMessage WithDeviceAccessToken(this HttpRequestMessage request, string deviceAccessToken)
    {
        // A null token is sent as an empty header value rather than leaving the header out.
        request.Headers.Add("X-Access-Token", deviceAccessToken ?? "");
        return request;
    }

    public static HttpRequestMessage WithOrganizationIdIfSet(this HttpRequestMessage request, ILocalPlayerSettingsService localPlayerSettings)
    {
        // With no SelectedTenantId setting stored, the request goes out without an organization
        // header.
        if (!localPlayerSettings.HasKey("SelectedTenantId"))
        {
            return request;
        }

        string selectedTenantId = localPlayerSettings.GetString("SelectedTenantId");
        request.WithHeader("X-Organization-Id", selectedTenantId ?? "");
        return request;
    }

    public static HttpRequestMessage WithJsonBody<T>(this HttpRequestMessage request, T payload)
    {
        var json = JsonSerializer.Serialize(payload);
        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        return request;
    }

    public static HttpRequestMessage WithHeader(this HttpRequestMessage request, string key, string value)
    {
        request.Headers.Add(key, value);
        return request;
    }

    /// <summary>
    /// Overwrites any existing value for the key and keeps the other query parameters. The value is
    /// URL-encoded when the query is rebuilt.
    /// </summary>
    public static HttpRequestMessage WithQueryParam(this HttpRequestMessage request, string key, string value)
    {
        if (request.RequestUri == null)
        {
            throw new ArgumentException("HttpRequestMessage.RequestUri cannot be null");
        }

        UriBuilder uriBuilder = new UriBuilder(request.RequestUri);
        var queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);
        queryParams[key] = value;
        uriBuilder.Query = queryParams.ToString() ?? string.Empty;

        request.RequestUri = uriBuilder.Uri;

        return request;
    }
    /// <summary>
    /// For example, limit 20 with token "abc" gives ?limit=20&amp;continueToken=abc, and limit 20
    /// with a blank token gives ?limit=20.
    /// </summary>
    public static HttpRequestMessage WithPaginationParams(this HttpRequestMessage request, int limit, string continueToken)
    {
        WithQueryParam(request, "limit", limit.ToString());

        if (!string.IsNullOrWhiteSpace(continueToken))
        {
            WithQueryParam(request, "continueToken", continueToken);
        }

        return request;
    }
}
