/*
 * Reads tenants through the shared API client under the tenants path, either one by id or one page
 * at a time.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints
{
    public class TenantEndpoint : CloudEndpoint, ITenantEndpoint
    {
        public TenantEndpoint(ICloudApiClient apiClient) : base(apiClient, "tenants")
        {
        }

        public async Task<CloudApiClientResponse<TenantResponse>> GetById(string tenantId, CancellationToken cancellationToken = default)
        {
            // The id is placed into the path as given, so tenantId abc requests the relative path
            // tenants/abc.
            return await ApiClient.Get<TenantResponse>($"{Endpoint}/{tenantId}", cancellationToken);
        }

        public async Task<CloudApiClientResponse<CloudApiPage<TenantResponse>>> GetPage(int pageSize, string continueToken = null, CancellationToken cancellationToken = default)
        {
            return await ApiClient.GetPage<TenantResponse>(Endpoint, pageSize, continueToken, cancellationToken);
        }
    }
}
