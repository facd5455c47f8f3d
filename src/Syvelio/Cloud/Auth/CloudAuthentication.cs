/*
 * Manages one signed-in cloud session, either by restoring credentials saved in local player
 * settings or by running the OpenID Connect device-code flow. In both cases new credentials are
 * accepted only after a check-in request to the API succeeds with them. Accepted credentials are
 * held in one refreshable wrapper, saved under a fixed settings key and used to set the local
 * player's name. GetCredentials refreshes them when they near expiry. Device-code login returns
 * the user code at once and finishes on a detached polling task that reports through OnLogin or
 * OnLoginError. Logout notifies the server first and then drops the in-memory and saved state.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Auth.OpenIdConnect;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Utilities;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.Utilities;

namespace Syvelio.Cloud.Auth
{
	/// <summary>
	/// Holds at most one session in _credentials. Every login path except SetCredentials builds a
	/// RefreshableCloudCredentials candidate, proves it with AreCredentialsValidForCheckIn, and
	/// only then stores it through CommitNewCredentials.
	/// </summary>
	public class CloudAuthentication : ICloudAuthentication
	{
		/// <summary>
		/// True exactly while _credentials is set: SetCredentials and CommitNewCredentials set it,
		/// and Logout clears it.
		/// </summary>
		public bool IsLoggedIn => _credentials != null;

		/// <summary>
		/// User-facing texts, sent in the CloudException passed to OnLoginError; the first is also
		/// returned in a failed DeviceCodeLoginData.
		/// </summary>
		private const string DeviceCodeInitiationFailedMessage = "Could not generate device code. Check your internet connection and try again.";
		private const string DeviceCodeActivationFailedMessage = "The authorization request failed. Try generating a new code.";
		private const string DeviceCodeActivationDeclinedMessage = "The authorization request was declined in the browser. Try creating a new code.";
		private const string DeviceCodeActivationExpiredMessage = "You lost internet connection or took too long. Try creating a new code.";
		/// <summary>
		/// Raised only when the device-code poll succeeds; restoring saved credentials or calling
		/// SetCredentials raises no event.
		/// </summary>
		public event Action OnLogin;
		public event Action OnLogout;
		public event Action<CloudException> OnLoginError;
		/// <summary>
		/// Raised by GetCredentials when a refresh throws; the session itself is not cleared.
		/// </summary>
		public event Action OnSessionExpired;

		private readonly IPlatformSettings _platformSettings;
		private readonly ICloudSettings _cloudSettings;
		private readonly ILocalPlayerSettingsService _localPlayerSettings;
		private readonly IHttpClient _httpClient;
		private readonly ILocalPlayerInfoService _localPlayerInfoService;
		private IRefreshableCloudCredentials _credentials;

		public CloudAuthentication(IPlatformSettings platformSettings,
			ICloudSettings cloudSettings,
			ILocalPlayerSettingsService localPlayerSettings,
			IHttpClient httpClient,
			ILocalPlayerInfoService localPlayerInfoService) 
		{
			_platformSettings = platformSettings;
			_cloudSettings = cloudSettings;
			_localPlayerSettings = localPlayerSettings;
			_httpClient = httpClient;
			_localPlayerInfoService = localPlayerInfoService;
		}

		/// <summary>
		/// Gets the stored credentials, refreshing them first if they are about to expire.
		/// </summary>
		/// <returns>Current credentials.</returns>
		public async Task<ICloudCredentials> GetCredentials(CancellationToken cancellationToken = default)
		{
			if (!IsLoggedIn || _credentials == null)
			{
				throw new ArgumentException("Make sure to log in using TryLoginWithSavedCredentials or StartAuthenticateWithDeviceCode before getting credentials");
			}

			try
			{
				// May call the token endpoint. Refreshed tokens stay in memory only, since the
				// saved copy in local settings is written solely by CommitNewCredentials.
				await _credentials.RefreshIfExpiring(cancellationToken);
				return _credentials.Get();
			}
			catch (Exception e)
			{
				// Any failure, cancellation included, is logged and signalled through
				// OnSessionExpired. The call then still returns the current, possibly expired,
				// credentials instead of throwing.
				Log.Write($"Cloud credentials could not be refreshed or have expired. Got exception: {e.Message}", LogLevel.Warning, LogContext.None, true);
				OnSessionExpired?.Invoke();
				return _credentials.Get();
			}
		}

		/// <summary>
		/// Used for testing and other purposes.
		/// </summary>
		public void SetCredentials(ICloudCredentials cloudCredentials)
		{
			// Takes the credentials as given: no check-in, no saved copy, no player name and no
			// OnLogin.
			_credentials = new RefreshableCloudCredentials(_platformSettings, _cloudSettings, cloudCredentials, _httpClient);
		}

		/// <summary>
		/// Attempts a login using the last stored id token. Works if the id token has not expired and the underlying user has not 
		/// changed. Will also not work if the underlying target API of the id token does not match the target API set by the application settings.
		/// </summary>
		/// <returns>True if a login via stored credentials was performed, false otherwise.</returns>
		public async Task<bool> TryLoginWithSavedCredentials(CancellationToken cancellationToken)
		{
			// An existing session wins: the saved credentials are not read and the call reports
			// true.
			if (IsLoggedIn)
			{
				Log.Write("User must be logged out before new logins can be attempted. This login attempt will be ignored.", LogLevel.Warning, LogContext.None, true);
				return true;
			}

			// The same key that CommitNewCredentials writes and Logout deletes; without it there
			// is nothing to restore.
			if (!_localPlayerSettings.HasKey("SyvelioCloudCredentials"))
			{
				return false;
			}

			try
			{
				Log.Write("Getting saved credentials from _localPlayerSettings", LogLevel.Info, LogContext.None, true);
				var savedCredentials = _localPlayerSettings.GetObject<CloudCredentials>("SyvelioCloudCredentials");
				var refreshableCredentials = new RefreshableCloudCredentials(_platformSettings, _cloudSettings, savedCredentials, _httpClient);

				// Cancellation here throws OperationCanceledException, which the outer catch turns
				// into a logged false instead of a thrown exception.
				cancellationToken.ThrowIfCancellationRequested();

				try
				{
					await refreshableCredentials.RefreshIfExpiring(cancellationToken);
				}
				catch (Exception e)
				{
					// A failed refresh leaves the saved key in place and the session empty, so the
					// user must log in again with a device code.
					Log.Write($"Saved credentials could not be refreshed. User must log in again to authenticate. Got exception: {e.Message}", LogLevel.Warning, LogContext.None, true);
					return false;
				}

				cancellationToken.ThrowIfCancellationRequested();

				// The server check rejects credentials from another environment or target API even
				// when the token refreshed fine.
				if (!await AreCredentialsValidForCheckIn(cancellationToken, refreshableCredentials))
				{
					Log.Write("Saved credentials are not valid for the CheckInEndpoint. This could be due to change of environment or target API.", LogLevel.Warning, LogContext.None, true);
					return false;
				}

				// Reached only after both checks pass; every false return above leaves
				// _credentials null.
				CommitNewCredentials(refreshableCredentials);

				return true;
			}
			catch (Exception e)
			{
				Log.Write($"There was an unexpected exception getting local credentials: {e.Message}", LogLevel.Error, LogContext.None, true);
				return false;
			}
		}

		/// <summary>
		/// Begins the user interaction of authenticating the application by Device Code Authorization.
		/// After the returned code and activation url are displayed, the application will poll for success/failure
		/// and use OnLogin/OnLoginError to notify the application. This will continue until the user inputs the code
		/// or the time for activation expires.
		/// </summary>
		/// <returns>Success if login by device code was initiated, false otherwise.</returns>
		public async Task<DeviceCodeLoginData> StartAuthenticateWithDeviceCode(CancellationToken cancellationToken)
		{
			if (IsLoggedIn)
			{
				// Unlike TryLoginWithSavedCredentials, which returns true when already logged in,
				// this path throws.
				throw new ArgumentException("Device code activation cannot be started because the user is already logged in. User must be logged out before new logins can be attempted.");
			}

			Log.Write("Initiating login at device code endpoint.", LogLevel.Info, LogContext.None, true);

			// The client id is picked for the current deployment environment; the poll and refresh
			// requests pick it the same way.
			var requestContent = new Dictionary<string, string>
			{
				{"client_id", _cloudSettings.OidcClientId.GetFor(_platformSettings.DeploymentEnv)},
				{"scope", _cloudSettings.OidcScopes}
			};

			using var request = new HttpRequestMessage(HttpMethod.Post, CloudUrlUtils.GetOidcDeviceCodeUrl(_platformSettings, _cloudSettings));
			request.Content = new FormUrlEncodedContent(requestContent);

			// Exceptions from sending or reading the response are not caught here and reach the
			// caller without OnLoginError; only a non-success status or a null body is reported as
			// a failure.
			using var response = await _httpClient.SendAsync(request, cancellationToken);

			if (!response.IsSuccessStatusCode)
			{
				OnLoginError?.Invoke(new CloudException(DeviceCodeInitiationFailedMessage));
				return DeviceCodeLoginData.CreateFailed(DeviceCodeInitiationFailedMessage);
			}

			var deviceAuthResponse = await response.Content.ReadFromJsonAsync<DeviceAuthorizationResponse>(cancellationToken);

			if (deviceAuthResponse == null)
			{
				OnLoginError?.Invoke(new CloudException(DeviceCodeInitiationFailedMessage));
				return DeviceCodeLoginData.CreateFailed(DeviceCodeInitiationFailedMessage);
			}

			Log.Write($"Starting to poll for device activation updates for user code '{deviceAuthResponse.UserCode}'.", LogLevel.Info, LogContext.None, true);

			// Polling runs detached with the same token, so this returns the user code before
			// activation, and cancelling the token later ends the poll with an
			// OperationCanceledException. The activation URL comes from settings, not from
			// VerificationUri.
			AsyncUtils.FireAndForget(PollForDeviceCodeUpdates(deviceAuthResponse, cancellationToken), "PollForDeviceCodeUpdates");
			return DeviceCodeLoginData.CreateSucceeded(
				deviceAuthResponse.UserCode, 
				CloudUrlUtils.GetDeviceCodeActivationUrl(_platformSettings, _cloudSettings));
		}

		/// <summary>
		/// Unlinks the locally stored credentials from the authenticated user by removing the id token 
		/// from the player's settings and clearing the local credentials.
		/// </summary>
		public async Task Logout(ICloudClient cloudClient, CancellationToken cancellationToken = default)
		{
			// The server is told first; if that call throws, the saved credentials and tenant id
			// are kept and OnLogout is not raised.
			await cloudClient.UserProfile.Logout(new LogoutRequest(GetUniqueDeviceId()), cancellationToken);
			_credentials = null;
			_localPlayerSettings.DeleteKey("SyvelioCloudCredentials");
			_localPlayerSettings.DeleteKey("SelectedTenantId");

			OnLogout?.Invoke();
		}

		/// <summary>
		/// Proves candidate credentials by posting a check-in with their id token as bearer token.
		/// Any non-success status means false, while a thrown exception propagates to the caller.
		/// </summary>
		private async Task<bool> AreCredentialsValidForCheckIn(CancellationToken cancellationToken, IRefreshableCloudCredentials refreshableCredentials)
		{
			Log.Write("Testing candidate credentials by pinging the CheckInEndpoint", LogLevel.Info, LogContext.None, true);

			var apiUrl = CloudUrlUtils.GetApiUrl(_platformSettings, _cloudSettings);
			var credentials = (CloudCredentials)refreshableCredentials.Get();
				
			using var request = new HttpRequestMessage(HttpMethod.Post, $"{apiUrl}/checkins")
				.WithBearerToken(credentials.IdToken)
				.WithJsonBody(new CheckInPostRequest("godot"))
				.WithTenantIdIfSet(_localPlayerSettings);

			using var response = await _httpClient.SendAsync(request, cancellationToken);
			return response.IsSuccessStatusCode;
		}

		/// <summary>
		/// Waits first and polls after, so an interval of 5 sends the first token request about
		/// 5000 ms after polling starts. The loop has no limit of its own: it ends on success, on a
		/// terminal error from HandleDeviceCodePollFail, or on an exception such as cancellation.
		/// </summary>
		private async Task PollForDeviceCodeUpdates(DeviceAuthorizationResponse deviceAuthResponse, CancellationToken cancellationToken)
		{
			while (true)
			{
				await Task.Delay(deviceAuthResponse.DesiredPollingRateSeconds * 1000, cancellationToken);

				Log.Write("Checking for updates on device code activation status.", LogLevel.Info, LogContext.None, true);

				var requestContent = new Dictionary<string, string>
				{
					{"client_id", _cloudSettings.OidcClientId.GetFor(_platformSettings.DeploymentEnv)},
					{"grant_type", _cloudSettings.OidcDeviceCodeGrantType},
					{"device_code", deviceAuthResponse.DeviceCode}
				};

				using var request = new HttpRequestMessage(HttpMethod.Post, CloudUrlUtils.GetOidcTokenUrl(_platformSettings, _cloudSettings))
					.WithHeader("User-Agent", GetUniqueDeviceId());
				request.Content = new FormUrlEncodedContent(requestContent);

				using var response = await _httpClient.SendAsync(request, cancellationToken);

				// Read before the status check because both the success handler and the failure
				// handler parse it.
				var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

				if (response.IsSuccessStatusCode)
				{
					await HandleDeviceCodePollSuccess(responseContent, cancellationToken);
					break;
				}

				if (HandleDeviceCodePollFail(responseContent))
				{
					break;
				}
			}
		}

		private async Task HandleDeviceCodePollSuccess(string responseContent, CancellationToken cancellationToken)
		{
			// A JSON body of null gives null and is reported as a failure; malformed JSON throws
			// and ends the poll without OnLoginError.
			var userAuthResponse = JsonSerializer.Deserialize<UserAuthenticationResponse>(responseContent);

			if (userAuthResponse == null)
			{
				OnLoginError?.Invoke(new CloudException(DeviceCodeActivationFailedMessage));
				return;
			}

			var newCredentials = new RefreshableCloudCredentials(_platformSettings, _cloudSettings, userAuthResponse.ToCredentials(), _httpClient);

			if (!await AreCredentialsValidForCheckIn(cancellationToken, newCredentials))
			{
				Log.Write("Device code credentials are not valid for the CheckInEndpoint. This could be due to a misconfiguration of cloud settings.", LogLevel.Warning, LogContext.None, true);
				OnLoginError?.Invoke(new CloudException(DeviceCodeActivationFailedMessage));
				return;
			}

			Log.Write("Device code was activated. Saving UserAuthenticationResponse to credentials.", LogLevel.Info, LogContext.None, true);
				
			// Credentials are checked, then saved and stored, and only then is OnLogin raised, so
			// its handlers already see IsLoggedIn as true.
			CommitNewCredentials(newCredentials);

			OnLogin?.Invoke();
		}

		/// <returns>True if polling should stop.</returns>
		private bool HandleDeviceCodePollFail(string responseContent)
		{
			// ErrorType parses ErrorTypeString on each read. A missing or unknown error string
			// makes Enum.Parse throw, which, like the default branch, ends the poll by exception
			// without OnLoginError.
			var errorResponse = JsonSerializer.Deserialize<ErrorAuthenticationResponse>(responseContent);
			if (errorResponse == null)
			{
				OnLoginError?.Invoke(new CloudException(DeviceCodeActivationFailedMessage));
				return true;
			}

			switch (errorResponse.ErrorType)
			{
				// The only case that keeps polling.
				case ErrorAuthenticationResponse.DeviceCodeAuthenticationError.authorization_pending:
					Log.Write("Device code activation is still pending. Checking again at the next polling interval.", LogLevel.Info, LogContext.None, true);
					return false;
				case ErrorAuthenticationResponse.DeviceCodeAuthenticationError.authorization_declined:
					OnLoginError?.Invoke(new CloudException(DeviceCodeActivationDeclinedMessage));
					return true;
				case ErrorAuthenticationResponse.DeviceCodeAuthenticationError.bad_verification_code:
					OnLoginError?.Invoke(new CloudException(DeviceCodeActivationFailedMessage));
					return true;
				case ErrorAuthenticationResponse.DeviceCodeAuthenticationError.expired_token:
					OnLoginError?.Invoke(new CloudException(DeviceCodeActivationExpiredMessage));
					return true;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Sets the player name and writes the saved copy before assigning _credentials, so
		/// IsLoggedIn turns true last.
		/// </summary>
		private void CommitNewCredentials(IRefreshableCloudCredentials newCredentials)
		{
			var credentials = (CloudCredentials) newCredentials.Get();
			_localPlayerInfoService.SetName(credentials.FullName);
			_localPlayerSettings.SetObject("SyvelioCloudCredentials", credentials);
			_credentials = newCredentials;
		}

		private static string GetUniqueDeviceId()
		{
			// A hash that stays the same between runs (string.GetHashCode is randomized per process).
			var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Godot.OS.GetUniqueId()));
			// Uses only the first four digest bytes, read in machine byte order, so the id is a
			// decimal Int32 string that may start with a minus sign.
			return BitConverter.ToInt32(hash).ToString();
		}
	}
}
