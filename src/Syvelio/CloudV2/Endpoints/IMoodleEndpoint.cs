/*
 * Declares Moodle calls for fetching the display name of a username and for sending an assignment
 * grade. Unlike most endpoints here, the cancellation token has no default and must be passed.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Networking;
using Syvelio.CloudV2.Models;

namespace Syvelio.CloudV2.Endpoints;

public interface IMoodleEndpoint {
	public Task<CloudApiClientResponse<MoodleDisplayNameResponse>> GetDisplayName(string username, CancellationToken cancellationToken);
	public Task SendAssignmentGrade(MoodleSendAssignmentGradeRequest request, CancellationToken cancellationToken);
}
