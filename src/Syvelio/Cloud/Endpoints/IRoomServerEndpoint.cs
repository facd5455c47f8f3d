/*
 * Declares the room server operations of the cloud API: paged listing, joining, leaving,
 * allocating, reading status or host, and adding a server item. Apart from GetPage, each call
 * takes one request object and answers with a RoomServerResponse wrapped in
 * CloudApiClientResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IRoomServerEndpoint
{
    public Task<CloudApiClientResponse<CloudApiPage<RoomServerResponse>>> GetPage(int pageSize, string? continueToken = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The join, status, item, host, allocation and leave calls all share one response type, so a
    /// caller can tell their results apart only by the request it sent.
    /// </summary>
    public Task<CloudApiClientResponse<RoomServerResponse>> Join(JoinRoomServerRequest request, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomServerResponse>> GetRoomServerStatus(GetRoomServerStatusRequest request, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomServerResponse>> AddRoomServerItem(AddRoomServerItemRequest request, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomServerResponse>> GetRoomServerHost(GetRoomServerHostRequest request, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomServerResponse>> AllocateRoomServer(AllocateRoomServerRequest request, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomServerResponse>> Leave(LeaveRoomServerRequest request, CancellationToken cancellationToken = default);
}
