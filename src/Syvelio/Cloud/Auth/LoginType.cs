/*
 * Names the two login modes: saved credentials or a device code.
 */
namespace Syvelio.Cloud.Auth;

public enum LoginType
{
    SavedCredentials,
    DeviceCode
}
