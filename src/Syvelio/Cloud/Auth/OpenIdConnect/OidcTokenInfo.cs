/*
 * Reads the claims of an OpenID Connect id token by decoding the JSON payload segment of the JWT.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Utilities;

namespace Syvelio.Cloud.Auth.OpenIdConnect
{
    [Serializable]
    public class OidcTokenInfo
    {
        [JsonPropertyName("aud")]
        public string Audience { get; set; }

        [JsonPropertyName("iss")]
        public string Issuer { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("given_name")]
        public string GivenName { get; set; }

        /// <summary>
        /// As JWT defines it, the exp claim counts seconds since the Unix epoch.
        /// </summary>
        [JsonPropertyName("exp")]
        public int ExpiresAtTimestamp { get; set; }

        [JsonPropertyName("email_verified")]
        public bool EmailVerified { get; set; }

        public static OidcTokenInfo FromIdTokenString(string token)
        {
            // A JWT is laid out as header.payload.signature, so index 1 is the claims part; a
            // token without a dot throws IndexOutOfRangeException.
            var jwtClaims = token.Split('.')[1];
            var b64Decoded = Base64EncodingUtils.FromUrlSafeB64(jwtClaims);
            return JsonSerializer.Deserialize<OidcTokenInfo>(Encoding.UTF8.GetString(b64Decoded, 0, b64Decoded.Length));
        }
    }
}
