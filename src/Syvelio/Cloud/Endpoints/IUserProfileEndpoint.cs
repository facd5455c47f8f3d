/*
 * Declares the current user's profile operations: fetch, update and logout. The profile calls take
 * no user id, and Logout returns a bare Task, so it yields no response object to inspect.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IUserProfileEndpoint
{
    public Task<CloudApiClientResponse<UserProfileResponse>> GetUserProfile(CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<UserProfileResponse>> UpdateUserProfile(UpdateUserProfileRequest request, CancellationToken cancellationToken = default);
    public Task Logout(LogoutRequest request, CancellationToken cancellationToken = default);
}
