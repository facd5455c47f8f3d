/*
 * Posts one check-in request and returns the check-in response wrapped in a client response, with
 * optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface ICheckInEndpoint
{
    Task<CloudApiClientResponse<CheckInResponse>> CheckIn(CheckInPostRequest request, CancellationToken cancellationToken = default);
}
