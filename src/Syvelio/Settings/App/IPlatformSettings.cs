/*
 * Declares read-only platform settings: the deployment environment, LAN and offline switches, a
 * username popup switch, and a multicast address with a discovery port.
 */
using Syvelio.Settings.App.Base;
using Syvelio.Utilities;

namespace Syvelio.Settings.App;

public interface IPlatformSettings : ISyvelioSettings
{
    DeploymentEnv DeploymentEnv { get; }
    bool EnableLan { get; }
    bool EnableOfflineMode { get; }
    bool EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalid { get; }
    string MulticastAddress { get; }
    int DiscoveryPort { get; }
}
