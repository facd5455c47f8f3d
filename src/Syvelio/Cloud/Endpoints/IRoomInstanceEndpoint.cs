/*
 * Declares the room instance operations of the cloud API: paged listing, lookup by id or by owning
 * room container, creation, update and deletion. Results arrive wrapped in CloudApiClientResponse,
 * and every call takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Json;
using System.Web;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IRoomInstanceEndpoint
{
    public Task<CloudApiClientResponse<CloudApiPage<RoomInstanceResponse>>> GetPage(int pageSize, string? continueToken = null, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomInstanceResponse>> GetById(string roomInstanceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a page but takes no continue token, so only the first page is reachable through this
    /// call; pageSize defaults to -1 when omitted.
    /// </summary>
    public Task<CloudApiClientResponse<CloudApiPage<RoomInstanceResponse>>> GetByRoomContainerId(string roomContainerId, int pageSize = -1, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomInstanceResponse>> Create(CreateRoomInstanceRequest request, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomInstanceResponse>> Update(UpdateRoomInstanceRequest request, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomInstanceResponse>> Delete(string roomInstanceId, CancellationToken cancellationToken = default);
}
