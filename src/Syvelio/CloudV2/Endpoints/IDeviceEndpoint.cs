using System.Threading;
using System.Threading.Tasks;
using Syvelio.CloudV2.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.CloudV2.Endpoints
{
    /// <summary>
    /// Calls about the device making the request, so no device id is passed.
    /// </summary>
    public interface IDeviceEndpoint {
        /// <summary>
        /// Gets current <see cref="DeviceDetails"/>.
        /// </summary>
        public Task<CloudApiClientResponse<DeviceDetails>> GetCurrentDeviceDetails(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Unregisters current device without existing session termination (Internal use only).
        /// </summary>
        public Task Unregister(CancellationToken cancellationToken = default);

        /// <summary>
        /// Update current device player details.
        /// </summary>
        /// <param name="request"></param>
        public Task<CloudApiClientResponse<DeviceDetails>> UpdatePlayer(UpdatePlayerRequest request, CancellationToken cancellationToken = default);
    }
}
