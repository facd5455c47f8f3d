/*
 * Creates activity log entries and reads them back in pages; each call returns a wrapped cloud
 * response and accepts optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IActivityLogEndpoint
{
    Task<CloudApiClientResponse<ActivityLogResponse>> Create(ActivityLogPostRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The optional continue token, null by default, selects where paging resumes.
    /// </summary>
    Task<CloudApiClientResponse<CloudApiPage<ActivityLogResponse>>> GetPage(int pageSize, string? continueToken = null, CancellationToken cancellationToken = default);
}
