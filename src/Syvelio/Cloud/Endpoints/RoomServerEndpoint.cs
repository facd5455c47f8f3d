/*
 * Drives room servers through the cloud API. Apart from paged listing, each action is a POST to a
 * named sub-path of Endpoint, such as "/join" or "/allocate", carrying a typed request that names
 * the room instance. Every action answers with a RoomServerResponse, whose status, address and
 * ports callers inspect afterwards. This class enforces no order among the calls and keeps no
 * state between them.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public class RoomServerEndpoint : CloudEndpoint, IRoomServerEndpoint
{
	public RoomServerEndpoint(ICloudApiClient apiClient) : base(apiClient, "roomservers") {}

	public async Task<CloudApiClientResponse<CloudApiPage<RoomServerResponse>>> GetPage(int pageSize, string continueToken = null, CancellationToken cancellationToken = default)
	{
		return await ApiClient.GetPage<RoomServerResponse>(Endpoint, pageSize, continueToken, cancellationToken);
	}

	/// <summary>
	/// The JoinRoomServerRequest arrives with exactly one hosting configuration set, chosen in its
	/// constructor from the runtime type passed in.
	/// </summary>
	public async Task<CloudApiClientResponse<RoomServerResponse>> Join(JoinRoomServerRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<JoinRoomServerRequest, RoomServerResponse>(Endpoint + "/join", request, cancellationToken);
	}

	/// <summary>
	/// A status query is sent as a POST rather than a GET, so the room instance id travels in the
	/// JSON body instead of the path.
	/// </summary>
	public async Task<CloudApiClientResponse<RoomServerResponse>> GetRoomServerStatus(GetRoomServerStatusRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<GetRoomServerStatusRequest, RoomServerResponse>(Endpoint + "/getroomserverstatus", request, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomServerResponse>> AddRoomServerItem(AddRoomServerItemRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<AddRoomServerItemRequest, RoomServerResponse>(Endpoint + "/addroomserveritem", request, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomServerResponse>> GetRoomServerHost(GetRoomServerHostRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<GetRoomServerHostRequest, RoomServerResponse>(Endpoint + "/getroomserverhost", request, cancellationToken);
	}

	public async Task<CloudApiClientResponse<RoomServerResponse>> AllocateRoomServer(AllocateRoomServerRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<AllocateRoomServerRequest, RoomServerResponse>(Endpoint + "/allocate", request, cancellationToken);
	}

	/// <summary>
	/// Leave sends only the room instance id, wrapped in LeaveRoomServerRequest.
	/// </summary>
	public async Task<CloudApiClientResponse<RoomServerResponse>> Leave(LeaveRoomServerRequest request, CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<LeaveRoomServerRequest, RoomServerResponse>(Endpoint + "/leave", request, cancellationToken);
	}
}
