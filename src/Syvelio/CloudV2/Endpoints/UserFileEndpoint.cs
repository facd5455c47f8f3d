/*
 * Lists and fetches user files through the shared client. GetPage hands the paging values to
 * ApiClient.GetPage, and GetById reads a single file by its id.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Endpoints;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;

namespace Syvelio.CloudV2.Endpoints;

public class UserFileEndpoint : CloudEndpoint, IUserFileEndpoint
{
    public UserFileEndpoint(ICloudApiClient apiClient)
        : base(apiClient, "files")
    {
    }

    public async Task<CloudApiClientResponse<CloudApiPage<UserFileResponse>>> GetPage(int pageSize,
        string continueToken = null, CancellationToken cancellationToken = default)
    {
        // pageSize and continueToken are passed on unchanged as the limit and continue token for
        // the request.
        return await ApiClient.GetPage<UserFileResponse>(Endpoint, pageSize, continueToken, cancellationToken);
    }

    public async Task<CloudApiClientResponse<UserFileResponse>> GetById(string userFileId,
        CancellationToken cancellationToken = default)
    {
        // userFileId is appended as the path segment after Endpoint.
        return await ApiClient.Get<UserFileResponse>($"{Endpoint}/{userFileId}",
            cancellationToken);
    }
}
