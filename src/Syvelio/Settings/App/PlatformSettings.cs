/*
 * Keeps platform options. The deployment environment lives in a process environment variable
 * rather than a field. The LAN, offline mode, popup, multicast and discovery settings are cached
 * in fields, which the constructor loads from project settings under syvelio/platform/. Each of
 * those property setters updates its field and writes the new value back through
 * SettingsUtils.SaveSetting. RegisterEditorSettings declares the same keys with the same defaults.
 */
using System;
using Syvelio.Utilities;
using Godot;
using Syvelio.Settings.App.Base;

namespace Syvelio.Settings.App
{
    public class PlatformSettings : IPlatformSettings
    {
        /// <summary>
        /// Public constant naming the process environment variable that backs DeploymentEnv.
        /// </summary>
        public const string DeploymentEnvEnvVarName = "SYVELIO_CLOUD_ENV";
        /// <summary>
        /// These paths are relative; every use prefixes them with syvelio/platform/.
        /// </summary>
        private const string EnableLanSettingPath = "enable_lan";
        private const string EnableOfflineModePath = "enable_offline_mode";
        private const string EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalidPath = "enable_show_popup_on_username_change_if_lms_service_is_invalid";
        private const string MulticastAddressSettingPath = "multicast_address";
        private const string DefaultMulticastAddress = "239.255.0.222";
        private const string DiscoveryPortSettingPath = "discovery_port";
        private const int DefaultDiscoveryPort = 49152;
        
        private bool _enableLan;
        /// <summary>
        /// The field initializers match the load and registration defaults: offline mode on, the
        /// LAN and popup flags off.
        /// </summary>
        private bool _enableOfflineMode = true;
        private bool _enableShowPopupUserNameChangeIfLmsServiceIsInvalid;
        private string _multicastAddress = DefaultMulticastAddress;
        private int _discoveryPort = DefaultDiscoveryPort;
        
        public PlatformSettings()
        {
            LoadFromProjectSettings();
        }
        
        #region Properties

        /// <summary>
        /// Writing sets a process environment variable; reading returns that value when it names an
        /// environment, and otherwise checks OS feature tags.
        /// </summary>
        public DeploymentEnv DeploymentEnv
        {
            get
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings. An unset
                // or unrecognised value falls through to the feature tag check.
                if (Enum.TryParse(OS.GetEnvironment(DeploymentEnvEnvVarName), out DeploymentEnv written))
                    return written;

                // Enum.GetValues yields members in ascending order of underlying value, and the
                // first member whose exact name is an OS feature tag wins.
                foreach (var env in Enum.GetValues<DeploymentEnv>())
                {
                    if (OS.HasFeature(env.ToString()))
                        return env;
                }

                // Reached when neither the variable nor any feature tag names a member.
                return DeploymentEnv.Unknown;
            }
            set
            {
                // Setting writes only the environment variable and nothing to project settings, so
                // the value lasts only for this process and the getter re-reads it on every
                // access.
                void SetDeploymentEnv()
                {
                    OS.SetEnvironment(DeploymentEnvEnvVarName, value.ToString());    
                }

                SetDeploymentEnv();
            } 
        }

        public bool EnableLan
        {
            get => _enableLan;
            set
            {
                _enableLan = value;
                // Setters write through on every assignment, even when the value is unchanged.
                SettingsUtils.SaveSetting($"syvelio/platform/{EnableLanSettingPath}", value);
            }
        }

        public bool EnableOfflineMode
        {
            get => _enableOfflineMode;
            set
            {
                _enableOfflineMode = value;
                SettingsUtils.SaveSetting($"syvelio/platform/{EnableOfflineModePath}", value);
            }
        }

        public bool EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalid
        {
            get => _enableShowPopupUserNameChangeIfLmsServiceIsInvalid;
            set
            {
                _enableShowPopupUserNameChangeIfLmsServiceIsInvalid = value;
                SettingsUtils.SaveSetting($"syvelio/platform/{EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalidPath}", value);
            }
        }

        public string MulticastAddress
        {
            get => _multicastAddress;
            set
            {
                _multicastAddress = value;
                SettingsUtils.SaveSetting($"syvelio/platform/{MulticastAddressSettingPath}", value);
            }
        }

        public int DiscoveryPort
        {
            get => _discoveryPort;
            set
            {
                _discoveryPort = value;
                SettingsUtils.SaveSetting($"syvelio/platform/{DiscoveryPortSettingPath}", value);    
            }
        }

        #endregion
        
        #region Methods
        /// <summary>
        /// Reads straight into the backing fields rather than the properties, so loading does not
        /// trigger SaveSetting writes.
        /// </summary>
        private void LoadFromProjectSettings()
        {
            void Load()
            {
                _enableLan = SettingsUtils.GetBool($"syvelio/platform/{EnableLanSettingPath}", false);
                _enableOfflineMode = SettingsUtils.GetBool($"syvelio/platform/{EnableOfflineModePath}", true);
                _enableShowPopupUserNameChangeIfLmsServiceIsInvalid = SettingsUtils.GetBool($"syvelio/platform/{EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalidPath}", false);
                // The multicast address and discovery port get the same constants as fallbacks
                // that the fields start with.
                _multicastAddress = SettingsUtils.GetString($"syvelio/platform/{MulticastAddressSettingPath}", DefaultMulticastAddress);
                _discoveryPort = SettingsUtils.GetInt($"syvelio/platform/{DiscoveryPortSettingPath}", DefaultDiscoveryPort);
            }

            Load();
        }

        /// <summary>
        /// Keys are relative and get the "syvelio/platform/" prefix here, matching the prefix used
        /// by the getters and setters.
        /// </summary>
        public static void RegisterEditorSettings()
        {
            // Unlike the helper in CloudSettings, type has no default here, so every call names
            // its Variant type.
            void Register(string path, Variant value, Variant.Type type)
            {
               SettingsUtils.RegisterSetting($"syvelio/platform/{path}", value, type);     
            }
            
            Register(EnableLanSettingPath, false, Variant.Type.Bool);
            Register(EnableOfflineModePath, true, Variant.Type.Bool);
            Register(EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalidPath, false, Variant.Type.Bool);
            Register(MulticastAddressSettingPath, DefaultMulticastAddress, Variant.Type.String);
            // The port is registered as Int, matching the GetInt call that loads it.
            Register(DiscoveryPortSettingPath, DefaultDiscoveryPort, Variant.Type.Int);
        }
        #endregion
    }
}
