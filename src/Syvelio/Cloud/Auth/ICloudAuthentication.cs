using System;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Auth.OpenIdConnect;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Auth;

public interface ICloudAuthentication
{
    bool IsLoggedIn { get; }

    event Action OnLogin;
    event Action OnLogout;

    /// <summary>
    /// This should be fired when a login was not possible because of an exception.
    /// See the OIDC guide for potential error codes.
    ///
    /// Exception is nullable if we couldn't serialize the string response to a PlayfabCloudException object.
    /// </summary>
    event Action<CloudException?> OnLoginError;

    /// <summary>
    /// Separate from OnLogout, so expiry can be handled apart from a requested logout.
    /// </summary>
    event Action OnSessionExpired;

    Task<ICloudCredentials> GetCredentials(CancellationToken cancellationToken);

    void SetCredentials(ICloudCredentials cloudCredentials);

    Task<bool> TryLoginWithSavedCredentials(CancellationToken cancellationToken);
    /// <summary>
    /// The nullable result means a caller must handle getting no device code data.
    /// </summary>
    Task<DeviceCodeLoginData?> StartAuthenticateWithDeviceCode(CancellationToken cancellationToken);
    /// <summary>
    /// Takes the client to act on; the default token is never cancelled.
    /// </summary>
    Task Logout(ICloudClient cloudClient, CancellationToken cancellationToken = new CancellationToken());
}
