/*
 * Reads user files through the shared API client under the userfiles path, either by page or by
 * single id. Both calls pass on the client's response wrapper as it comes.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints
{
    /// <summary>
    /// Manager for all User file/asset/save game operations.
    /// </summary>
    public class UserFileEndpoint : CloudEndpoint, IUserFileEndpoint
    {
        /// <summary>
        /// The base constructor stores userfiles as Endpoint, the prefix of both routes below.
        /// </summary>
        public UserFileEndpoint(ICloudApiClient apiClient) : base(apiClient, "userfiles")
        {
        }
        public async Task<CloudApiClientResponse<CloudApiPage<UserFileResponse>>> GetPage(int pageSize, string continueToken = null, CancellationToken cancellationToken = default)
        {
            return await ApiClient.GetPage<UserFileResponse>(Endpoint, pageSize, continueToken, cancellationToken);
        }

        public async Task<CloudApiClientResponse<UserFileResponse>> GetById(string userFileId, CancellationToken cancellationToken = default)
        {
            // Example: userFileId f1 gives the path userfiles/f1.
            return await ApiClient.Get<UserFileResponse>($"{Endpoint}/{userFileId}", cancellationToken);
        }
    }
}
