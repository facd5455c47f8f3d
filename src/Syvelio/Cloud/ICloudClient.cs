/*
 * Single entry point to the cloud, exposing authentication plus one endpoint object for each
 * resource: check-ins, rooms, scenarios, profile, tenant, logs, files, device, analytics and more.
 * Callers reach every service through these properties; AnalyticsService, for one, treats a null
 * Analytics as an error.
 */
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Endpoints;
using Syvelio.CloudV2.Endpoints;

namespace Syvelio.Cloud;

public interface ICloudClient
{
    ICloudAuthentication Auth { get; }
    ICheckInEndpoint CheckIns { get; }
    IRoomServerEndpoint RoomServers { get; }
    IRoomContainerEndpoint RoomContainers { get; }
    IRoomInstanceEndpoint RoomInstances { get; }
    IScenarioEndpoint Scenarios { get; }
    IUserProfileEndpoint UserProfile { get; }
    ITenantEndpoint Tenant { get; }
    IActivityLogEndpoint ActivityLogs { get; }
    IUserFileEndpoint UserFiles { get; }
    IXApiEndpoint XApi { get; }
    
    IDeviceEndpoint Device { get; }
    IMoodleEndpoint Moodle { get; }
    IAnalyticsEndpoint Analytics { get; }
}
