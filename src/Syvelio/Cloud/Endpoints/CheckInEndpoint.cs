/*
 * Posts a CheckInPostRequest to the check-in route and returns the CheckInResponse wrapped in a
 * CloudApiClientResponse, keeping no state beyond the client held by CloudEndpoint.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public class CheckInEndpoint : CloudEndpoint, ICheckInEndpoint
{
	public CheckInEndpoint(ICloudApiClient apiClient) : base(apiClient, "checkins") {}

	public async Task<CloudApiClientResponse<CheckInResponse>> CheckIn(CheckInPostRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<CheckInPostRequest, CheckInResponse>(Endpoint, request, cancellationToken);
	}
}
