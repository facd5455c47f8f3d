/*
 * Wraps one CloudCredentials value and replaces it with a fresh set from the OIDC token endpoint,
 * obtained with the refresh token. RefreshIfExpiring refreshes only when the current set expires
 * within ten minutes. Refresh throws on a missing refresh token, a failed request or an empty
 * body, and in each case the old set stays in place.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Auth.OpenIdConnect;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Utilities;
using Syvelio.Foundation.Observability;
using Syvelio.Settings.App;

namespace Syvelio.Cloud.Auth
{
	public class RefreshableCloudCredentials : IRefreshableCloudCredentials
	{
		private readonly IHttpClient _httpClient;
		private readonly IPlatformSettings _platformSettings;
		private readonly ICloudSettings _cloudSettings;

		private CloudCredentials _currentCredentials;

		public RefreshableCloudCredentials(IPlatformSettings platformSettings, ICloudSettings cloudSettings, ICloudCredentials initialCredentials, IHttpClient httpClient)
		{
			_platformSettings = platformSettings;
			_cloudSettings = cloudSettings;
			// Unboxing to the struct throws InvalidCastException for any other ICloudCredentials
			// type and NullReferenceException for null.
			_currentCredentials = (CloudCredentials) initialCredentials;
			_httpClient = httpClient;
		}

		/// <inheritdoc/>
		public ICloudCredentials Get()
		{
			// Returns the struct boxed, so callers get a copy that does not change when a later
			// refresh replaces the field.
			return _currentCredentials;
		}

		/// <inheritdoc/>
		public async Task Refresh(CancellationToken cancellationToken)
		{
			if (string.IsNullOrWhiteSpace(_currentCredentials.RefreshToken))
			{
				throw new ArgumentException("Credentials are missing refresh token, cannot refresh.");
			}

			Log.Write("Initiating CloudCredentials refresh through token endpoint.", LogLevel.Info, LogContext.None, true);

			var requestContent = new Dictionary<string, string>
			{
				{"client_id", _cloudSettings.OidcClientId.GetFor(_platformSettings.DeploymentEnv)},
				{"grant_type", _cloudSettings.OidcRefreshTokenGrantType},
				{"refresh_token", _currentCredentials.RefreshToken}
			};

			using var request = new HttpRequestMessage(HttpMethod.Post, CloudUrlUtils.GetOidcTokenUrl(_platformSettings, _cloudSettings));
			request.Content = new FormUrlEncodedContent(requestContent);

			var response = await _httpClient.SendAsync(request, cancellationToken);
			
			var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);
			
			if (!response.IsSuccessStatusCode)
			{
				throw new InvalidOperationException($"Could not refresh credentials. Request failed with message: {responseContent}");
			}

			var userAuthResponse = JsonSerializer.Deserialize<UserAuthenticationResponse>(responseContent);
			
			if (userAuthResponse == null)
			{
				throw new JsonException($"Could not deserialize UserAuthenticationResponse. Content was: {responseContent}");
			}

			// The whole set is replaced; only a refresh token missing from the new response is
			// carried over from the old one.
			var newCredentials = userAuthResponse.ToCredentials();
			if (string.IsNullOrWhiteSpace(newCredentials.RefreshToken))
			{
				newCredentials = newCredentials with { RefreshToken = _currentCredentials.RefreshToken };
			}
			_currentCredentials = newCredentials;
		}

		/// <inheritdoc/>
		public async Task RefreshIfExpiring(CancellationToken cancellationToken)
		{
			// Example: ExpiresOn 12:05 UTC checked at 11:58 UTC leaves 7 minutes, under the
			// 10-minute threshold of ExpiresSoon, so a refresh runs. An already expired set gives
			// negative minutes and also refreshes.
			if (_currentCredentials.HasExpired || _currentCredentials.ExpiresSoon)
			{
				// Refreshing token which is about to expire, scheduled refresh token may have failed.
				Log.Write($"Cloud credentials expires at {_currentCredentials.ExpiresOn.ToShortTimeString()}. Token refresh will be attempted.", LogLevel.Info, LogContext.None, true);
				
				await Refresh(cancellationToken);
			}
		}
	}
}
