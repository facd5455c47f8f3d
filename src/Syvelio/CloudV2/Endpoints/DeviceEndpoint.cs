/*
 * Wraps the device resource through the shared ApiClient. It reads and updates the current device
 * on the 'me' sub-path and unregisters on the 'unregister' sub-path.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.CloudV2.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.CloudV2.Endpoints;

public class DeviceEndpoint : CloudEndpoint, IDeviceEndpoint
{
    public DeviceEndpoint(ICloudApiClient apiClient) : base(apiClient, "devices")
    {
    }

    public async Task<CloudApiClientResponse<DeviceDetails>> GetCurrentDeviceDetails(
        CancellationToken cancellationToken = default)
    {
        return await ApiClient.Get<DeviceDetails>($"{Endpoint}/me", cancellationToken);
    }

    public async Task Unregister(CancellationToken cancellationToken = default)
    {
        // The Delete result is discarded, so an error status from unregistering is not reported to
        // the caller.
        await ApiClient.Delete<object>($"{Endpoint}/unregister", cancellationToken);
    }

    public async Task<CloudApiClientResponse<DeviceDetails>> UpdatePlayer(UpdatePlayerRequest request,
        CancellationToken cancellationToken = default)
    {
        // Uses POST on the same 'me' path that GetCurrentDeviceDetails reads with GET, and returns
        // the DeviceDetails that the server sends back.
        return await ApiClient.Post<UpdatePlayerRequest, DeviceDetails>($"{Endpoint}/me", request, cancellationToken);
    }
}
