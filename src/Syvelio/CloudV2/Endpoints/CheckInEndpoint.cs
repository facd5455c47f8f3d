/*
 * Answers check-ins locally without contacting the API. Every call succeeds with a response whose
 * only set field is a fixed Origin string.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Endpoints;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Models;

namespace Syvelio.CloudV2.Endpoints;

public class CheckInEndpoint : CloudEndpoint, ICheckInEndpoint
{
    public CheckInEndpoint(ICloudApiClient apiClient)
        : base(apiClient, "checkins")
    {
    }

    /// <summary>
    /// The request and token are unused, so Succeeded is true whatever they hold, including a null
    /// request.
    /// </summary>
    public async Task<CloudApiClientResponse<CheckInResponse>> CheckIn(CheckInPostRequest request,
        CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
        return new CloudApiClientResponse<CheckInResponse>
        {
            Succeeded = true,
            Data = new CheckInResponse
            {
                Origin = "godot"
            }
        };
    }
}
