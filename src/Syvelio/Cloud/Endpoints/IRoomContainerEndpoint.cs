/*
 * Declares the room container operations of the cloud API: one paged listing, plus lookup,
 * creation and deletion by id. Every call returns its result inside a CloudApiClientResponse and
 * takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Json;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IRoomContainerEndpoint
{
    public Task<CloudApiClientResponse<CloudApiPage<RoomContainerResponse>>> GetPage(int pageSize, string? continueToken = null, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomContainerResponse>> GetById(string roomContainerId, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<RoomContainerResponse>> Create(CreateRoomContainerRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Delete also returns a RoomContainerResponse rather than a bare Task.
    /// </summary>
    public Task<CloudApiClientResponse<RoomContainerResponse>> Delete(string roomContainerId, CancellationToken cancellationToken = default);
}
