using System;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Auth
{
    /// <summary>
    /// Saved to player settings as JSON under the property names below.
    /// </summary>
    [Serializable]
    public struct CloudCredentials : ICloudCredentials
    {
        // Claims taken from the user identity "token" (id token)
        [JsonPropertyName("firstName")]
        public string FirstName { get; set; }

        [JsonPropertyName("fullName")]
        public string FullName { get; set; }

        // Id token used for authentication with our APIs. This token is user specific
        [JsonPropertyName("idToken")]
        public string IdToken { get; set; }

        // Refresh token used when initial tokens expire. This is an opaque token that can be exchanged
        // for a new access token
        [JsonPropertyName("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonPropertyName("emailVerified")]
        public bool IsEmailVerified { get; set; }
        
        [JsonPropertyName("expiresOn")]
        public string ExpiresOnString { get; set; }

        /// <summary>
        /// Parsed on every access with the current culture; a null or badly formatted string
        /// throws.
        /// </summary>
        [JsonIgnore] 
        public DateTime ExpiresOn => DateTime.Parse(ExpiresOnString); 
        
        /// <summary>
        /// A token with 9 minutes left counts as expiring soon, and so does one that has already
        /// expired, since the difference is negative.
        /// </summary>
        [JsonIgnore] 
        public bool ExpiresSoon => (ExpiresOn.ToUniversalTime() - DateTime.UtcNow).TotalMinutes < 10;
        
        [JsonIgnore] 
        public bool HasExpired => DateTime.UtcNow >= ExpiresOn.ToUniversalTime();
    }
}
