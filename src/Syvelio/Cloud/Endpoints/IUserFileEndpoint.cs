/*
 * Declares read-only access to user files in the cloud API: a paged listing and lookup by id, both
 * wrapped in CloudApiClientResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IUserFileEndpoint
{
    public Task<CloudApiClientResponse<CloudApiPage<UserFileResponse>>> GetPage(int pageSize, string? continueToken = null, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<UserFileResponse>> GetById(string userFileId, CancellationToken cancellationToken = default);
}
