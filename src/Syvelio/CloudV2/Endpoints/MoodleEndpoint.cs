/*
 * Fetches a display name for a username and posts an assignment grade through the shared client.
 * Both calls require a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.CloudV2.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.CloudV2.Endpoints;

public class MoodleEndpoint : CloudEndpoint, IMoodleEndpoint
{
    public MoodleEndpoint(ICloudApiClient apiClient) : base(apiClient, "moodle")
    {
    }

    public async Task<CloudApiClientResponse<MoodleDisplayNameResponse>> GetDisplayName(string username,
        CancellationToken cancellationToken)
    {
        // The username is placed as given as the last path segment after 'displayname'.
        return await ApiClient.Get<MoodleDisplayNameResponse>($"{Endpoint}/displayname/{username}",
            cancellationToken);
    }

    public async Task SendAssignmentGrade(MoodleSendAssignmentGradeRequest request, CancellationToken cancellationToken)
    {
        // The post result is discarded; only exceptions thrown by the client reach the caller.
        await ApiClient.Post<MoodleSendAssignmentGradeRequest, object>($"{Endpoint}/assignment/grade", request,
            cancellationToken);
    }
}
