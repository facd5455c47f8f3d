/*
 * Fluent helpers that add headers to a request and return the same instance, so CloudApiClient can
 * chain them while it builds each message.
 */
using System.Net.Http;
using Syvelio.Cloud.Networking;
using Syvelio.Settings.Player;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Syvelio.CloudV2.Networking;

public static class HttpRequestMessageExtensions
{
    public static HttpRequestMessage WithDeviceAccessToken(this HttpRequestMessage request, string deviceAccessToken)
    {
        // A null token still adds the header, with an empty value.
        request.Headers.Add("X-Access-Token", deviceAccessToken ?? "");
        return request;
    }

    public static HttpRequestMessage WithOrganizationIdIfSet(this HttpRequestMessage request, ILocalPlayerSettingsService localPlayerSettings)
    {
        // Without the stored key, no organization header is sent; a stored null value gives an
        // empty header value.
        if (!localPlayerSettings.HasKey("SelectedTenantId"))
        {
            return request;
        }

        string selectedTenantId = localPlayerSettings.GetString("SelectedTenantId");
        request.WithHeader("X-Organization-Id", selectedTenantId ?? "");
        return request;
    }
}
