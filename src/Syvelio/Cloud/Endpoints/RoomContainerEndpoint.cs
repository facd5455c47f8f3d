/*
 * Covers the room container resource: paged listing, reading one, creating and deleting. Reads and
 * deletes of a single container build their path by appending a slash and the container id to
 * Endpoint, while listing and creating use Endpoint itself; each call hands its path to
 * ICloudApiClient and returns the wrapped response unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public class RoomContainerEndpoint : CloudEndpoint, IRoomContainerEndpoint
{
	public RoomContainerEndpoint(ICloudApiClient apiClient) : base(apiClient, "roomcontainers") {}

	public async Task<CloudApiClientResponse<CloudApiPage<RoomContainerResponse>>> GetPage(int pageSize,
		string continueToken = null, CancellationToken cancellationToken = default)
	{
		return await ApiClient.GetPage<RoomContainerResponse>(Endpoint, pageSize, continueToken, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomContainerResponse>> GetById(string roomContainerId,
		CancellationToken cancellationToken = default)
	{
		// For id "abc" the request goes to Endpoint + "/abc"; the id is joined as given, so it
		// must already be usable as a path segment.
		return await ApiClient.Get<RoomContainerResponse>(Endpoint +"/"+ roomContainerId, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomContainerResponse>> Create(CreateRoomContainerRequest request,
		CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<CreateRoomContainerRequest, RoomContainerResponse>(Endpoint, request, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomContainerResponse>> Delete(string roomContainerId, CancellationToken cancellationToken = default)
	{
		// Delete also expects a RoomContainerResponse back from the client, not an empty result.
		return await ApiClient.Delete<RoomContainerResponse>(Endpoint +"/"+ roomContainerId, cancellationToken);
	}

}
