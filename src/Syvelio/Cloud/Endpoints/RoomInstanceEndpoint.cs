/*
 * Covers the room instance resource in the same shape as the room container endpoint, plus a
 * lookup by parent container and an update. Ids for reading and deleting go into the path after a
 * slash, the container filter goes into a query string, and create and update send their request
 * objects as the body.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public class RoomInstanceEndpoint : CloudEndpoint, IRoomInstanceEndpoint
{
	public RoomInstanceEndpoint(ICloudApiClient apiClient) : base(apiClient, "roominstances") {}

	public async Task<CloudApiClientResponse<CloudApiPage<RoomInstanceResponse>>> GetPage(int pageSize,
		string continueToken = null, CancellationToken cancellationToken = default)
	{
		return await ApiClient.GetPage<RoomInstanceResponse>(Endpoint, pageSize, continueToken, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomInstanceResponse>> GetById(string roomInstanceId,
		CancellationToken cancellationToken = default)
	{
		return await ApiClient.Get<RoomInstanceResponse>(Endpoint + "/" + roomInstanceId, cancellationToken);
	}

	/// <summary>
	/// Only a single paged call is possible here: there is no continuation token parameter, so null
	/// is always forwarded, and the default pageSize of -1 reaches GetPage unchanged.
	/// </summary>
	public async Task<CloudApiClientResponse<CloudApiPage<RoomInstanceResponse>>> GetByRoomContainerId(string roomContainerId, int pageSize = -1,
		CancellationToken cancellationToken = default)
	{
		// For roomContainerId "c1" the path becomes Endpoint + "?roomContainerId=c1"; the id is
		// joined as given.
		return await ApiClient.GetPage<RoomInstanceResponse>(Endpoint + "?roomContainerId=" + roomContainerId, pageSize, null, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomInstanceResponse>> Create(CreateRoomInstanceRequest request,
		CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<CreateRoomInstanceRequest, RoomInstanceResponse>(Endpoint, request, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomInstanceResponse>> Update(UpdateRoomInstanceRequest request,
		CancellationToken cancellationToken = default)
	{
		// The PUT targets Endpoint itself with no id in the path, so the instance is picked out
		// only by the "id" that UpdateRoomInstanceRequest carries in its body.
		return await ApiClient.Put<UpdateRoomInstanceRequest, RoomInstanceResponse>(Endpoint, request, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomInstanceResponse>> Delete(string roomInstanceId, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Delete<RoomInstanceResponse>(Endpoint + "/" + roomInstanceId, cancellationToken);
	}

}
