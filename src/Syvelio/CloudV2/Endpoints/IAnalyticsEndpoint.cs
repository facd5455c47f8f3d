/*
 * Declares one analytics call that pushes a player event and returns a bare Task, so no response
 * body comes back.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.CloudV2.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.CloudV2.Endpoints
{
    public interface IAnalyticsEndpoint
    {
        public Task PushPlayerEvent(PlayerEventRequest request, CancellationToken cancellationToken = default);
    }
}
