/*
 * Wraps the activity log route of the cloud API: one method posts a new log entry and another
 * reads entries a page at a time, both handing all transport to the injected ICloudApiClient and
 * returning its wrapped response unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public class ActivityLogEndpoint : CloudEndpoint, IActivityLogEndpoint
{
	/// <summary>
	/// Hands the client and the route name "activitylogs" to CloudEndpoint; both methods then read
	/// the route back through Endpoint.
	/// </summary>
	public ActivityLogEndpoint(ICloudApiClient apiClient) : base(apiClient, "activitylogs") {}

	public async Task<CloudApiClientResponse<ActivityLogResponse>> Create(ActivityLogPostRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<ActivityLogPostRequest, ActivityLogResponse>(Endpoint, request, cancellationToken);
	}

	/// <summary>
	/// Pass the continueToken from the previous page to fetch the next one; the default null sends
	/// no token.
	/// </summary>
	public async Task<CloudApiClientResponse<CloudApiPage<ActivityLogResponse>>> GetPage(int pageSize, string continueToken = null, CancellationToken cancellationToken = default)
	{
		return await ApiClient.GetPage<ActivityLogResponse>(Endpoint, pageSize, continueToken, cancellationToken);
	}
}
