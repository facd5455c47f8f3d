/*
 * Holds cloud, API and OIDC login configuration. Every property starts from a built-in default and
 * is overwritten from project settings under the syvelio/cloud/ prefix when the object is
 * constructed. RegisterEditorSettings declares the same keys with defaults equal to the property
 * initializers, so the two lists must be changed together. Values that differ per deployment
 * environment are kept in DeploymentEnvVar triples. After construction every property is read-only
 * to callers.
 */
using Godot;
using Syvelio.Utilities;
using Syvelio.Settings.App.Base;


namespace Syvelio.Settings.App
{
    public class CloudSettings : ICloudSettings
    {
        /// <summary>
        /// Loading runs in the constructor body, after the property initializers have set the
        /// defaults that LoadFromProjectSettings passes as fallbacks.
        /// </summary>
        public CloudSettings ()
        {
            LoadFromProjectSettings();
        }

        #region Properties

        /// <summary>
        /// The code builds these triples in development, staging, production order and reads them
        /// back through the Development, Staging and Production members.
        /// </summary>
        public DeploymentEnvVar<string> EnvironmentName { get; private set; } =
            new("dev", "stage", "prod");

        public string CustomerIdentifier { get; private set; } = "app";
        public string ApiHostname { get; private set; } = "api.platform.example";
        public string ApiVersion { get; private set; } = "v2";
        public string EngineProjectId { get; private set; } = "godot-engine";
        public string LoginHostname { get; private set; } = "login.platform.example";
        // Hardcoded to avoid using (at least the in this context irrelevant) dependencies:
        public DeploymentEnvVar<string> OidcClientId { get; private set; } = new(
            "YOUR_DEV_OIDC_CLIENT_ID",
            "YOUR_STAGE_OIDC_CLIENT_ID",
            "YOUR_PROD_OIDC_CLIENT_ID"
        );
        public string OidcScopes { get; private set; } = "openid profile email offline_access";
        public string OidcDeviceCodeGrantType { get; private set; } = "urn:ietf:params:oauth:grant-type:device_code";
        public string OidcRefreshTokenGrantType { get; private set; } = "refresh_token";
        public string PlayFabBuildId { get; private set; } = "YOUR_PLAYFAB_BUILD_ID";
        public string PlayFabTitleId { get; private set; } = "YOUR_PLAYFAB_TITLE_ID";
        public string OverriddenCloudUrl { get; private set; } = "";
        /// <summary>
        /// These three flags start as false, matching the false defaults registered for them in
        /// RegisterEditorSettings.
        /// </summary>
        public bool UseLegacyPlayFabHosting { get; private set; }
        public bool UseDeviceLoginFlow { get; private set; }
        public bool UseMoodle { get; private set; }
        public string OidcDeviceCodeRoute { get; private set; } = "oauth/device/code";
        public string OidcCodeActivationRoute { get; private set; } = "activate";
        public string OidcTokenRoute { get; private set; } = "oauth/token";

        #endregion
        

        #region Methods
        
        /// <summary>
        /// Each lookup passes the property's current, initializer-set value as the fallback
        /// argument, and the result replaces the property.
        /// </summary>
        private void LoadFromProjectSettings()
        {
            // Environments:
            var devEnv = SettingsUtils.GetString("syvelio/cloud/environment_name/dev", EnvironmentName.Development);
            var stageEnv = SettingsUtils.GetString("syvelio/cloud/environment_name/stage", EnvironmentName.Staging);
            var prodEnv = SettingsUtils.GetString("syvelio/cloud/environment_name/prod", EnvironmentName.Production);
            // A DeploymentEnvVar is replaced as a whole. Its three strings are read separately,
            // each with the old triple's member as fallback, then combined into a new instance.
            EnvironmentName = new DeploymentEnvVar<string>(devEnv, stageEnv, prodEnv);

            // API
            CustomerIdentifier = SettingsUtils.GetString("syvelio/cloud/customer_identifier", CustomerIdentifier);
            ApiHostname = SettingsUtils.GetString("syvelio/cloud/api_hostname", ApiHostname);
            ApiVersion = SettingsUtils.GetString("syvelio/cloud/api_version", ApiVersion);

            // Other
            EngineProjectId = SettingsUtils.GetString("syvelio/cloud/sdk_project_id", EngineProjectId);
            LoginHostname = SettingsUtils.GetString("syvelio/cloud/login_hostname", LoginHostname);
            UseLegacyPlayFabHosting = SettingsUtils.GetBool("syvelio/cloud/use_legacy_playfab_hosting", UseLegacyPlayFabHosting);

            // The multiplayer_build_id key feeds PlayFabBuildId, another key whose name differs
            // from its property.
            PlayFabBuildId = SettingsUtils.GetString("syvelio/cloud/multiplayer_build_id", PlayFabBuildId);
            PlayFabTitleId = SettingsUtils.GetString("syvelio/cloud/playfab_title_id", PlayFabTitleId);
            OverriddenCloudUrl = SettingsUtils.GetString("syvelio/cloud/overridden_cloud_url", OverriddenCloudUrl);

            UseDeviceLoginFlow = SettingsUtils.GetBool("syvelio/cloud/use_device_login_flow", UseDeviceLoginFlow);
            UseMoodle = SettingsUtils.GetBool("syvelio/cloud/use_moodle", UseMoodle);

            // OIDC connector configuration
            var devClientId = SettingsUtils.GetString("syvelio/cloud/oidc_client_id/dev", OidcClientId.Development);
            var stageClientId = SettingsUtils.GetString("syvelio/cloud/oidc_client_id/stage", OidcClientId.Staging);
            var prodClientId = SettingsUtils.GetString("syvelio/cloud/oidc_client_id/prod", OidcClientId.Production);
            // Same per-environment rebuild as EnvironmentName, with the initializer triple's
            // members as fallbacks.
            OidcClientId = new DeploymentEnvVar<string>(devClientId, stageClientId, prodClientId);
            OidcScopes = SettingsUtils.GetString("syvelio/cloud/oidc_scopes", OidcScopes);
            OidcDeviceCodeGrantType = SettingsUtils.GetString("syvelio/cloud/oidc_device_code_grant_type", OidcDeviceCodeGrantType);
            OidcRefreshTokenGrantType = SettingsUtils.GetString("syvelio/cloud/oidc_refresh_token_grant_type", OidcRefreshTokenGrantType);
            OidcDeviceCodeRoute = SettingsUtils.GetString("syvelio/cloud/oidc_device_code_route", OidcDeviceCodeRoute);
            OidcCodeActivationRoute = SettingsUtils.GetString("syvelio/cloud/oidc_code_activation_route", OidcCodeActivationRoute);
            OidcTokenRoute = SettingsUtils.GetString("syvelio/cloud/oidc_token_route", OidcTokenRoute);
        }
        
        /// <summary>
        /// Static, so keys can be declared without constructing a CloudSettings, whose constructor
        /// reads them. It declares every key that LoadFromProjectSettings reads.
        /// </summary>
        public static void RegisterEditorSettings()
        {
            // Local helper that makes String the default Variant type; the three boolean keys pass
            // Variant.Type.Bool explicitly.
            void Register(string path, Variant defaultValue, Variant.Type type = Variant.Type.String)
            {
                SettingsUtils.RegisterSetting(path, defaultValue, type);
            }

            // Environments:
            Register("syvelio/cloud/environment_name/dev", "dev");
            Register("syvelio/cloud/environment_name/stage", "stage");
            Register("syvelio/cloud/environment_name/prod", "prod");

            // API
            Register("syvelio/cloud/customer_identifier", "app");
            Register("syvelio/cloud/api_hostname", "api.platform.example");
            Register("syvelio/cloud/api_version", "v2");

            // Other
            Register("syvelio/cloud/sdk_project_id", "godot-engine");
            Register("syvelio/cloud/login_hostname", "login.platform.example");
            Register("syvelio/cloud/use_legacy_playfab_hosting", false, Variant.Type.Bool);
            
            Register("syvelio/cloud/multiplayer_build_id", "YOUR_PLAYFAB_BUILD_ID");
            Register("syvelio/cloud/playfab_title_id", "YOUR_PLAYFAB_TITLE_ID");
            Register("syvelio/cloud/overridden_cloud_url", "");

            Register("syvelio/cloud/use_device_login_flow", false, Variant.Type.Bool);
            Register("syvelio/cloud/use_moodle", false, Variant.Type.Bool);

            // Hardcoded to avoid using (at least the in this context irrelevant) dependencies:
            Register("syvelio/cloud/oidc_client_id/dev", "YOUR_DEV_OIDC_CLIENT_ID");
            Register("syvelio/cloud/oidc_client_id/stage", "YOUR_STAGE_OIDC_CLIENT_ID");
            Register("syvelio/cloud/oidc_client_id/prod", "YOUR_PROD_OIDC_CLIENT_ID");
            // Scopes are one space-separated string, the form OAuth uses for its scope parameter.
            Register("syvelio/cloud/oidc_scopes", "openid profile email offline_access");
            // The device code grant type is a URN, while the refresh token grant type is the plain
            // refresh_token value.
            Register("syvelio/cloud/oidc_device_code_grant_type", "urn:ietf:params:oauth:grant-type:device_code");
            Register("syvelio/cloud/oidc_refresh_token_grant_type", "refresh_token");
            // Routes are stored without a leading slash.
            Register("syvelio/cloud/oidc_device_code_route", "oauth/device/code");
            Register("syvelio/cloud/oidc_code_activation_route", "activate");
            Register("syvelio/cloud/oidc_token_route", "oauth/token");
        }
        
        #endregion
    }
}
