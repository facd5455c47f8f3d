/*
 * Authenticates this device with the cloud through a device access token rather than a user login.
 * A token saved in local player settings is tried first, then one looked up by the OS device id.
 * Failing both, the caller starts enrollment, which returns a code and polls the server in the
 * background until the device is paired. Tokens from each of these sources are checked against the
 * devices/me endpoint before CommitNewCredentials saves them and IsLoggedIn becomes true.
 * Background results arrive through OnLogin and OnLoginError, and Logout unregisters the device
 * and deletes the saved token.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Utilities;
using Syvelio.CloudV2.Networking;
using Syvelio.Foundation.Observability;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.Utilities;
using Godot;

namespace Syvelio.CloudV2.Auth;

public class CloudAuthentication : ICloudAuthentication
{
    /// <summary>
    /// Settings key under which DeviceCredentials persist between runs.
    /// </summary>
    private const string CloudCredentialsKey = "SyvelioCloudCredentials";
    /// <summary>
    /// Settings key for an enrollment code; GetOrGenerateDeviceCode reuses a non-empty value stored
    /// here, and CommitNewCredentials deletes it once pairing succeeds.
    /// </summary>
    private const string DeviceLoginEnrollCodeKey = "DeviceLoginEnrollCode";

    public event Action OnLogin;
    public event Action OnLogout;
    public event Action<Cloud.Models.Base.CloudException> OnLoginError;
    public event Action OnSessionExpired;

    private readonly IPlatformSettings _platformSettings;
    private readonly ICloudSettings _cloudSettings;
    private readonly ILocalPlayerSettingsService _localPlayerSettings;
    private readonly IHttpClient _httpClient;
    private ICloudCredentials _credentials;

    /// <summary>
    /// Null when no credentials are set or when they are another ICloudCredentials type; because
    /// DeviceCredentials is a struct, the cast yields a copy.
    /// </summary>
    private DeviceCredentials? DeviceCredentials => _credentials as DeviceCredentials?;

    /// <summary>
    /// A token that is empty but not null still counts as logged in.
    /// </summary>
    public bool IsLoggedIn => DeviceCredentials?.AccessToken != null;

    public CloudAuthentication(IPlatformSettings platformSettings, ICloudSettings cloudSettings,
        ILocalPlayerSettingsService localPlayerSettings, IHttpClient httpClient)
    {
        _platformSettings = platformSettings;
        _cloudSettings = cloudSettings;
        _localPlayerSettings = localPlayerSettings;
        _httpClient = httpClient;
    }

    /// <summary>
    /// Replaces the credentials without verifying or saving them, so IsLoggedIn follows whatever is
    /// passed here.
    /// </summary>
    public void SetCredentials(ICloudCredentials deviceCredentials)
    {
        _credentials = deviceCredentials;
    }

    public async Task<ICloudCredentials> GetCredentials(CancellationToken cancellationToken)
    {
        // The credentials are already in memory; awaiting the completed task makes no request.
        if (!IsLoggedIn || DeviceCredentials == null)
        {
            throw new ArgumentException("Device credentials are missing. Device is not authenticated.");
        }

        await Task.CompletedTask;
        return (ICloudCredentials)DeviceCredentials;
    }

    public async Task<bool> TryLoginWithSavedCredentials(CancellationToken cancellationToken)
    {
        // An existing login is reported as success without a new attempt.
        if (IsLoggedIn)
        {
            Log.Write(
                "User must be logged out before new logins can be attempted. This login attempt will be ignored.",
                LogLevel.Warning);
            return true;
        }

        // A saved entry is only a candidate until the server accepts its token.
        var credentialsValid = _localPlayerSettings.HasKey(CloudCredentialsKey);
        try
        {
            DeviceCredentials? deviceCredentials = null;

            if (credentialsValid)
            {
                (credentialsValid, deviceCredentials) = await VerifySavedCredentials(cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Falls back to the device id when nothing was saved, the saved token was empty, or
            // the server rejected it.
            if (!credentialsValid)
            {
                (credentialsValid, deviceCredentials) = await VerifyCredentialsFromDeviceId(cancellationToken);
            }

            if (!credentialsValid || deviceCredentials == null)
            {
                Log.Write(
                    "There was no valid credentials found either from saved credentials or from device Id.",
                    LogLevel.Warning);
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Persisting the accepted token lets the next launch succeed on the saved-credentials
            // path.
            CommitNewCredentials((DeviceCredentials)deviceCredentials);
            return true;
        }
        catch (Exception e)
        {
            // Request failures and cancellation both end here and give false instead of throwing.
            Log.Write($"There was an unexpected exception getting local credentials: {e.Message}", LogLevel.Error);
            return false;
        }
    }

    private async Task<(bool, DeviceCredentials?)> VerifyCredentialsFromDeviceId(CancellationToken cancellationToken)
    {
        var deviceId = OS.GetUniqueId();
        // Without a device id there is nothing to look up, so no request is made.
        if (string.IsNullOrEmpty(deviceId))
        {
            return (false, null);
        }

        var credentialsFromDeviceId = await GetCredentialsUsingDeviceId(deviceId, cancellationToken);
        if (credentialsFromDeviceId == null)
        {
            return (false, null);
        }

        // The looked-up token is verified as well, and the credentials are returned with the
        // result so the caller can commit them.
        return (await VerifyDeviceCredentials(credentialsFromDeviceId.Value.AccessToken, cancellationToken),
            credentialsFromDeviceId);
    }

    private async Task<(bool, DeviceCredentials?)> VerifySavedCredentials(CancellationToken cancellationToken)
    {
        Log.Write("Getting saved credentials from localPlayerSettings", LogLevel.Info);
        var loadedCredentials = _localPlayerSettings.GetObject<DeviceCredentials>(CloudCredentialsKey);

        // A saved entry without a token fails without any request.
        if (string.IsNullOrWhiteSpace(loadedCredentials.AccessToken))
        {
            return (false, loadedCredentials);
        }

        return (await VerifyDeviceCredentials(loadedCredentials.AccessToken,
            cancellationToken), loadedCredentials);
    }

    // Save credentials and clear any temp entries in local settings
    private void CommitNewCredentials(DeviceCredentials deviceCredentials)
    {
        _localPlayerSettings.SetObject(CloudCredentialsKey, deviceCredentials);

        // Removing the code means a later enrollment generates a fresh one.
        if (_localPlayerSettings.HasKey(DeviceLoginEnrollCodeKey))
        {
            _localPlayerSettings.DeleteKey(DeviceLoginEnrollCodeKey);
        }

        // Assigning last makes IsLoggedIn true only after the token is stored.
        _credentials = deviceCredentials;
    }

    public Task<Cloud.Auth.OpenIdConnect.DeviceCodeLoginData>
        StartAuthenticateWithDeviceCode(CancellationToken cancellationToken = default)
    {
        if (IsLoggedIn)
        {
            throw new
                ArgumentException("Device code activation cannot be started because the user is already logged in. User must be logged out before new logins can be attempted.");
        }

        // Start the login flow
        Log.Write("Initiating device enrollment flow.", LogLevel.Info);
        // The code returned to the caller is the same one sent while polling, so the user enters
        // exactly what the server waits for.
        var request = new DeviceEnrollmentRequest { Code = GetOrGenerateDeviceCode(), DeviceId = OS.GetUniqueId() };
        // Polling runs unawaited, so the code returns at once; the outcome arrives later through
        // OnLogin or OnLoginError. Apart from a final server answer, only the caller's token stops
        // the polling.
        AsyncUtils.FireAndForget(PollDeviceEnroll(request, cancellationToken), nameof(PollDeviceEnroll));

        return Task.FromResult(new Cloud.Auth.OpenIdConnect.DeviceCodeLoginData
        {
            UserCode = request.Code
        });
    }

    private async Task PollDeviceEnroll(DeviceEnrollmentRequest deviceEnrollmentRequest,
        CancellationToken cancellationToken = default)
    {
        // Posts the same request about once a second and retries after non-success responses. The
        // loop ends when a response is handled as final, when the token cancels the delay or send,
        // or when an exception escapes.
        while (true)
        {
            // The delay comes first, so even the first request waits a second.
            await Task.Delay(1000, cancellationToken);

            var apiUrl = CloudUrlUtils.GetApiUrl(_platformSettings, _cloudSettings);
            using var request = new HttpRequestMessage(HttpMethod.Post, $"{apiUrl}/devices/enroll")
                .WithJsonBody(deviceEnrollmentRequest);
            using var response = await _httpClient.SendAsync(request, cancellationToken);
            if (response.IsSuccessStatusCode && await HandleDeviceCodePollSuccess(response, cancellationToken))
            {
                break;
            }
        }
    }

    private async Task<bool> HandleDeviceCodePollSuccess(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var enrollmentResponse = await response.Content.ReadFromJsonAsync<DeviceEnrollmentResponse>(cancellationToken);
        // Returning true ends polling, and only Pending keeps it going. A null body or an unlisted
        // status throws, which ends polling without raising OnLoginError.
        switch (enrollmentResponse?.Status)
        {
            case EnrollmentStatus.Pending:
                return false;

            case EnrollmentStatus.Ready:
                // A Ready answer is still checked against devices/me before it is committed and
                // OnLogin fires.
                if (enrollmentResponse.AccessToken == null)
                {
                    OnLoginError?.Invoke(
                        new Cloud.Models.Base.CloudException("Device enrollment failed. Missing credentials in response."));
                    return true;
                }
                if (!await VerifyDeviceCredentials(enrollmentResponse.AccessToken, cancellationToken))
                {
                    OnLoginError?.Invoke(
                        new Cloud.Models.Base.CloudException("Device enrollment failed. Credentials are not valid."));
                    return true;
                }
                CommitNewCredentials(new DeviceCredentials { AccessToken = enrollmentResponse.AccessToken });
                OnLogin?.Invoke();
                return true;

            case EnrollmentStatus.AlreadyEnrolled:
                OnLoginError?.Invoke(
                    new Cloud.Models.Base.CloudException("Device enrollment failed. Device already paired with organization."));
                return true;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary> Returns true if provided device credentials are valid. </summary>
    private async Task<bool> VerifyDeviceCredentials(string deviceAccessToken,
        CancellationToken cancellationToken = default)
    {
        var apiUrl = CloudUrlUtils.GetApiUrl(_platformSettings, _cloudSettings);
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{apiUrl}/devices/me")
            .WithDeviceAccessToken(deviceAccessToken);
        using var response = await _httpClient.SendAsync(request, cancellationToken);
        // Any non-success status, server errors included, counts as invalid; only exceptions from
        // the send itself propagate.
        return response.IsSuccessStatusCode;
    }

    private string GetOrGenerateDeviceCode()
    {
        if (_localPlayerSettings.HasKey(DeviceLoginEnrollCodeKey))
        {
            var existingCode = _localPlayerSettings.GetString(DeviceLoginEnrollCodeKey);
            if (!string.IsNullOrEmpty(existingCode))
            {
                return existingCode;
            }
        }

        // Four random bytes become eight uppercase hex characters; for example, 0x1A 0x2B 0x3C
        // 0x4D gives "1A2B3C4D".
        return Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(4));
    }

    public async Task Logout(ICloudClient cloudClient, CancellationToken cancellationToken = default)
    {
        if (cloudClient.Device == null)
        {
            throw new NullReferenceException("cloudClient.Device is null");
        }

        // The server call runs first; if it throws, the token and saved entry remain and OnLogout
        // does not fire.
        await cloudClient.Device.Unregister(cancellationToken);
        _credentials = null;
        _localPlayerSettings.DeleteKey(CloudCredentialsKey);
        OnLogout?.Invoke();
    }

    private async Task<DeviceCredentials?> GetCredentialsUsingDeviceId(string deviceId,
        CancellationToken cancellationToken = default)
    {
        var request = new DeviceIdRequest { DeviceId = deviceId };
        var apiUrl = CloudUrlUtils.GetApiUrl(_platformSettings, _cloudSettings);
        using var req = new HttpRequestMessage(HttpMethod.Post, $"{apiUrl}/devices/deviceid")
            .WithJsonBody(request);
        using var response = await _httpClient.SendAsync(req, cancellationToken);

        // A successful response whose body lacks a token still yields credentials with a null
        // token, and the caller sends that token on for verification.
        if (!response.IsSuccessStatusCode) return null;
        var deviceLoginResponse = await response.Content.ReadFromJsonAsync<DeviceEnrollmentResponse>(cancellationToken);
        return new DeviceCredentials { AccessToken = deviceLoginResponse?.AccessToken };
    }
}

/// <summary>
/// Serialized under the credentials key; the JSON name matches the accessToken field of the
/// server's enrollment response.
/// </summary>
[Serializable]
public struct DeviceCredentials : ICloudCredentials
{
    [System.Text.Json.Serialization.JsonPropertyName("accessToken")]
    public string AccessToken { get; set; }
}

public class DeviceEnrollmentRequest
{
    [System.Text.Json.Serialization.JsonPropertyName("code")] public string Code { get; init; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("deviceId")]
    public string DeviceId { get; init; } = "";
}

public class DeviceIdRequest
{
    [System.Text.Json.Serialization.JsonPropertyName("deviceId")]
    [Required]
    public string DeviceId { get; init; } = "";
}

/// <summary>
/// Read by both the enrollment poll and the device id lookup; the lookup uses only AccessToken.
/// </summary>
public class DeviceEnrollmentResponse
{
    [System.Text.Json.Serialization.JsonPropertyName("status")]
    public EnrollmentStatus Status { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("code")]
    public string Code { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("accessToken")]
    public string AccessToken { get; init; }
}
