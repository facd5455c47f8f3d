/*
 * Declares read-only tenant access: lookup by id and a paged listing. Unlike the other GetPage
 * declarations, pageSize is optional here and defaults to -1.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface ITenantEndpoint
{
    public Task<CloudApiClientResponse<TenantResponse>> GetById(string tenantId, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<CloudApiPage<TenantResponse>>> GetPage(int pageSize = -1, string? continueToken = null, CancellationToken cancellationToken = default);
}
