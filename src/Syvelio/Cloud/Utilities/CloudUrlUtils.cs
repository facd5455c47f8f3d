using System;
using Syvelio.Settings.App;
using Syvelio.Utilities;

namespace Syvelio.Cloud.Utilities
{
    /// <summary>
    /// Builds the service and login addresses for the current deployment environment from cloud
    /// settings.
    /// </summary>
    public static class CloudUrlUtils
    {
        public static string GetApiUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            // A non-empty override wins over every computed address, including the device login
            // form.
            if (string.IsNullOrEmpty(cloudSettings.OverriddenCloudUrl))
            {
                // Device login puts the customer identifier in the host name instead of the path,
                // and drops the API version.
                if (cloudSettings.UseDeviceLoginFlow)
                {
                    return $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.CustomerIdentifier}.{cloudSettings.ApiHostname}";
                }
                
                return $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.ApiHostname}/{cloudSettings.CustomerIdentifier}/{cloudSettings.ApiVersion}";
            }
            
            return cloudSettings.OverriddenCloudUrl;
        }
        
        public static string GetOidcTokenUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            return $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.LoginHostname}/{cloudSettings.OidcTokenRoute}";
        }
        
        public static string GetOidcDeviceCodeUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            return $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.LoginHostname}/{cloudSettings.OidcDeviceCodeRoute}";
        }

        public static string GetDeviceCodeActivationUrl(IPlatformSettings platformSettings, ICloudSettings cloudSettings)
        {
            return $"https://{GetEnvPrefix(platformSettings, cloudSettings)}{cloudSettings.LoginHostname}/{cloudSettings.OidcCodeActivationRoute}";
        }
        
        /// <summary>
        /// Development and staging get "{name}." in front of the host; production gets nothing; any
        /// other environment value throws.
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
