/*
 * Builds the cloud endpoint objects that the app calls through, all sharing one API client whose
 * authentication is exposed as Auth. Endpoints common to both backends are always created. The
 * device login setting chooses between the CloudV2 and the older implementations for the rest.
 */
using Syvelio.Cloud;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Endpoints;
using Syvelio.Cloud.Networking;
using Syvelio.CloudV2.Endpoints;
using Syvelio.Settings.App;

namespace Syvelio.Cloud;

public class CloudClient : ICloudClient
{
    private readonly ICloudApiClient _apiClient;
    public ICloudAuthentication Auth => _apiClient.Auth;

    public ICheckInEndpoint CheckIns { get; }
    public IRoomServerEndpoint RoomServers { get; }
    public IRoomContainerEndpoint RoomContainers { get; }
    public IRoomInstanceEndpoint RoomInstances { get; }
    public IScenarioEndpoint Scenarios { get; }
    public IUserProfileEndpoint UserProfile { get; }
    public ITenantEndpoint Tenant { get; }
    public IActivityLogEndpoint ActivityLogs { get; }
    public IUserFileEndpoint UserFiles { get; }
    public IXApiEndpoint XApi { get; }
    public CloudV2.Endpoints.IDeviceEndpoint Device { get; }
    public IMoodleEndpoint Moodle { get; }
    public IAnalyticsEndpoint Analytics { get; }

    public CloudClient(ICloudSettings cloudSettings, ICloudApiClient apiClient)
    {
        _apiClient = apiClient;

        RoomContainers = new RoomContainerEndpoint(apiClient);
        RoomInstances = new RoomInstanceEndpoint(apiClient);
        Scenarios = new ScenarioEndpoint(apiClient);
        RoomServers = new RoomServerEndpoint(apiClient);
        Tenant = new TenantEndpoint(apiClient);
        
        // Only the device login flow creates Device, Moodle and Analytics; otherwise they stay
        // null. CloudAuthentication.Logout, for one, throws when Device is null.
        if (cloudSettings.UseDeviceLoginFlow)
        {
            ActivityLogs = new CloudV2.Endpoints.ActivityLogEndpoint(apiClient);
            CheckIns = new CloudV2.Endpoints.CheckInEndpoint(apiClient);
            UserFiles = new CloudV2.Endpoints.UserFileEndpoint(apiClient);
            UserProfile = new CloudV2.Endpoints.UserProfileEndpoint(apiClient);
            Device = new DeviceEndpoint(apiClient);
            Moodle = new MoodleEndpoint(apiClient);
            Analytics = new AnalyticsEndpoint(apiClient);
        }
        else
        {
            ActivityLogs = new Syvelio.Cloud.Endpoints.ActivityLogEndpoint(apiClient);
            CheckIns = new Syvelio.Cloud.Endpoints.CheckInEndpoint(apiClient);
            UserFiles = new Syvelio.Cloud.Endpoints.UserFileEndpoint(apiClient);
            UserProfile = new Syvelio.Cloud.Endpoints.UserProfileEndpoint(apiClient);
        }

        // XApi uses the older implementation whichever flow is set.
        XApi = new Syvelio.Cloud.Endpoints.XApiEndpoint(apiClient);
    }
}
