/*
 * Declares read-only cloud settings that extend ISyvelioSettings. They cover the API host and
 * version, customer and project ids, PlayFab ids, the login host, and the OIDC client, scopes,
 * grant types and routes. EnvironmentName and OidcClientId are typed DeploymentEnvVar<string>
 * rather than string.
 */
using Syvelio.Settings.App.Base;
using Syvelio.Utilities;

namespace Syvelio.Settings.App;

public interface ICloudSettings : ISyvelioSettings
{
    DeploymentEnvVar<string> EnvironmentName { get; }
    string CustomerIdentifier { get; }
    string ApiHostname { get; }
    string ApiVersion { get; }
    string EngineProjectId { get; }
    bool UseLegacyPlayFabHosting { get; }
    string PlayFabBuildId { get; }
    string PlayFabTitleId { get; }
    string OverriddenCloudUrl { get; }
    bool UseDeviceLoginFlow { get; }
    bool UseMoodle { get; }
    string LoginHostname { get; }
    DeploymentEnvVar<string> OidcClientId { get; }
    string OidcScopes { get; }
    string OidcDeviceCodeGrantType { get; }
    string OidcRefreshTokenGrantType { get; }
    string OidcDeviceCodeRoute { get; }
    string OidcCodeActivationRoute { get; }
    string OidcTokenRoute { get; }
}
