/*
 * Shared constant key strings for locally stored player settings; the code that writes a setting
 * and the code that reads it must use the same constant, since a differing string finds nothing.
 */
namespace Syvelio.Cloud.Utilities;

public static class LocalPlayerSettingsKeys
{
    public const string AppLanguageKey = "AppLanguage";
    public const string FirstLaunchKey = "FirstLaunch";
    public const string SelectedTenantId = "SelectedTenantId";
    public const string CredentialsSettingsKey = "SyvelioCloudCredentials";
    public const string CustomName = "CustomName";
    public const string DeviceLoginEnrollCodeKey = "DeviceLoginEnrollCode";
}
