/*
 * Holds an OpenID Connect token response, with each property bound to its snake_case JSON field,
 * and turns it into CloudCredentials. The names, email verification and expiry come from claims in
 * the decoded ID token rather than from expires_in. The raw ID and refresh tokens are copied
 * across unchanged.
 */
using System;
using System.Globalization;
using System.Text.Json.Serialization;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;

namespace Syvelio.Cloud.Auth.OpenIdConnect;

[Serializable]
public class UserAuthenticationResponse
{
	[JsonPropertyName("token_type")]
	public string TokenType { get; set; }
	[JsonPropertyName("scope")]
	public string Scope { get; set; }
	[JsonPropertyName("expires_in")]
	public int ExpiresInSeconds { get; set; }
	[JsonPropertyName("access_token")]
	public string AccessToken { get; set; }
	[JsonPropertyName("id_token")]
	public string IdToken { get; set; }
	[JsonPropertyName("refresh_token")]
	public string RefreshToken { get; set; }

	/// <summary>
	/// Converts the authentication response to the internal data structure
	/// </summary>
	public CloudCredentials ToCredentials()
	{
		// All identity claims and the expiry are read from the ID token, so AccessToken and
		// ExpiresInSeconds play no part here.
		OidcTokenInfo info = OidcTokenInfo.FromIdTokenString(IdToken);

		// Sometimes given_name is not returned, so we will infer it from the name
		string firstName = info.GivenName;
		
		if (string.IsNullOrWhiteSpace(firstName))
		{
			// Takes the first space-separated word of the full name, so "First Last" gives
			// "First"; with no usable name either, "Unknown" is used.
			firstName = string.IsNullOrWhiteSpace(info.Name) ? "Unknown" : info.Name.Split(' ')[0];
		}
		
		var credentials = new CloudCredentials();
		credentials.FullName = info.Name;
		credentials.FirstName = firstName;
		credentials.IdToken = IdToken;
		credentials.RefreshToken = RefreshToken;
		
		// ExpiresAtTimestamp is counted in seconds from the Unix epoch in UTC, so a value of 90
		// lands 90 seconds past it.
		DateTime expiration = new(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
		expiration = expiration.AddSeconds(info.ExpiresAtTimestamp);
		// The "o" round-trip format with invariant culture keeps the UTC marker, so the string
		// parses back to the same instant.
		credentials.ExpiresOnString = expiration.ToString("o", CultureInfo.InvariantCulture);
		credentials.IsEmailVerified = info.EmailVerified;

		return credentials;
	}
}
