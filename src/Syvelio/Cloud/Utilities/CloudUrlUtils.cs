/*
 * Builds the cloud API and login addresses from the deployment environment and the cloud settings.
 * A non-production environment puts its name and a dot in front of the host, and every address
 * gives way to OverriddenCloudUrl when that is non-empty.
 */
using System;
using Syvelio.Settings.App;
using Syvelio.Utilities;

namespace Syvelio.Cloud.Utilities
{
    public static class CloudUrlUtils
    {
        public static string GetApiUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            // A non-empty override wins over every computed address, including the device login
            // form and the login host's routes (see GetLoginUrl).
            if (string.IsNullOrEmpty(cloudSettings.OverriddenCloudUrl))
            {
                if (cloudSettings.UseDeviceLoginFlow)
                {
                    return $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.CustomerIdentifier}.{cloudSettings.ApiHostname}";
                }
                
                return $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.ApiHostname}/{cloudSettings.CustomerIdentifier}/{cloudSettings.ApiVersion}";
            }
            
            return cloudSettings.OverriddenCloudUrl;
        }
        
        /// <summary>
        /// The three OIDC addresses differ only in the route, taken from settings and appended
        /// after the login host.
        /// </summary>
        public static string GetOidcTokenUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            return GetLoginUrl(platformSettings, cloudSettings, cloudSettings.OidcTokenRoute);
        }
        
        public static string GetOidcDeviceCodeUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            return GetLoginUrl(platformSettings, cloudSettings, cloudSettings.OidcDeviceCodeRoute);
        }

        public static string GetDeviceCodeActivationUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            return GetLoginUrl(platformSettings, cloudSettings, cloudSettings.OidcCodeActivationRoute);
        }
        
        /// <summary>
        /// The login host's address for a route, or the overridden cloud address followed by the route.
        /// </summary>
        private static string GetLoginUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings, string route)
        {
            return string.IsNullOrEmpty(cloudSettings.OverriddenCloudUrl)
                ? $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.LoginHostname}/{route}"
                : $"{cloudSettings.OverriddenCloudUrl}/{route}";
        }

        /// <summary>
        /// GetFor runs before the switch, even for production; any environment other than the three
        /// listed throws ArgumentOutOfRangeException, and that reaches every address builder that
        /// needs a prefix.
        /// </summary>
        private static string GetEnvPrefix(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            var env = platformSettings.DeploymentEnv;
            var environmentName = cloudSettings.EnvironmentName.GetFor(env);

            return env switch
            {
                DeploymentEnv.Development or DeploymentEnv.Staging => $"{environmentName}.",
                DeploymentEnv.Production => "",
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
