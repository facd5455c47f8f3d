/*
 * Covers the signed-in user's profile under the users path: reading and updating users/profile and
 * posting a logout to users/logout.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints
{
    public class UserProfileEndpoint : CloudEndpoint, IUserProfileEndpoint
    {
        public UserProfileEndpoint(ICloudApiClient apiClient) : base(apiClient, "users")
        {
        }

        public async Task<CloudApiClientResponse<UserProfileResponse>> GetUserProfile(CancellationToken cancellationToken = default)
        {
            return await ApiClient.Get<UserProfileResponse>($"{Endpoint}/profile", cancellationToken);
        }
        
        public async Task<CloudApiClientResponse<UserProfileResponse>> UpdateUserProfile(UpdateUserProfileRequest request, 
            CancellationToken cancellationToken = default)
        {
            return await ApiClient.Put<UpdateUserProfileRequest, UserProfileResponse>($"{Endpoint}/profile", request, cancellationToken);
        }
        
        /// <summary>
        /// CloudAuthentication.Logout calls this before clearing local credentials, passing the
        /// hashed device id. The response is typed as object and discarded, and the method returns
        /// once the post completes.
        /// </summary>
        public async Task Logout(LogoutRequest request, CancellationToken cancellationToken = default) 
        {
            await ApiClient.Post<LogoutRequest, object>($"{Endpoint}/logout", request, cancellationToken);
        }
    }
}
