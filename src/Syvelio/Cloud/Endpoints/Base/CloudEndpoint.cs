/*
 * Base for endpoint classes: holds the shared API client and the path segment that subclasses put
 * in front of their routes.
 */
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints.Base
{
    public abstract class CloudEndpoint
    {
        protected readonly ICloudApiClient ApiClient;
        protected string Endpoint { get; }

        protected CloudEndpoint(ICloudApiClient apiClient, string endpoint)
        {
            ApiClient = apiClient;
            Endpoint = endpoint;
        }
    }
}
