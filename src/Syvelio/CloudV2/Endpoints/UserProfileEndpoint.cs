/*
 * Serves the user profile calls locally without sending any request. Reads return a fixed profile,
 * updates echo back only the name, and logout completes with no effect.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Endpoints;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Models;

namespace Syvelio.CloudV2.Endpoints;

public class UserProfileEndpoint : CloudEndpoint, IUserProfileEndpoint
{
    public UserProfileEndpoint(ICloudApiClient apiClient)
        : base(apiClient, "users")
    {
    }

    /// <summary>
    /// Every call returns the same fixed Id and Name with an empty TenantRoles dictionary, whatever
    /// device is signed in.
    /// </summary>
    public async Task<CloudApiClientResponse<UserProfileResponse>> GetUserProfile(
        CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
        return new CloudApiClientResponse<UserProfileResponse>
        {
            Succeeded = true,
            Data = new UserProfileResponse
            {
                Id = "000000",
                Name = "Dummy User",
                TenantRoles = new Dictionary<string, UserRole>()
            }
        };
    }

    /// <summary>
    /// Only FullName is read from the request, and a null FullName becomes an empty Name. Id is not
    /// set on the returned profile.
    /// </summary>
    public async Task<CloudApiClientResponse<UserProfileResponse>> UpdateUserProfile(UpdateUserProfileRequest request,
        CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
        return new CloudApiClientResponse<UserProfileResponse>
        {
            Succeeded = true,
            Data = new UserProfileResponse
            {
                Name = request.FullName ?? string.Empty,
                TenantRoles = new Dictionary<string, UserRole>()
            }
        };
    }

    /// <summary>
    /// Completes at once; neither the request nor the token is used.
    /// </summary>
    public async Task Logout(LogoutRequest request, CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
    }
}
