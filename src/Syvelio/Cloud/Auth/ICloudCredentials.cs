namespace Syvelio.Cloud.Auth;

/// <summary>
/// Credentials of one login mode (CloudCredentials for the browser login, DeviceCredentials for the
/// device login). Each API client casts them to the type of its own mode.
/// </summary>
public interface ICloudCredentials
{
}
