/*
 * Posts player events to the event sub-path of the base Endpoint through the shared client.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.CloudV2.Models;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Endpoints.Base;

namespace Syvelio.CloudV2.Endpoints;

public class AnalyticsEndpoint : CloudEndpoint, IAnalyticsEndpoint
{
    public AnalyticsEndpoint(ICloudApiClient apiClient) : base(apiClient, "analytics")
    {
    }

    public async Task PushPlayerEvent(PlayerEventRequest request, CancellationToken cancellationToken = default)
    {
        // The client's response is awaited but not inspected, so only exceptions reach the caller.
        await ApiClient.Post<PlayerEventRequest, object>(Endpoint + "/event",
            request, cancellationToken);
    }
}
