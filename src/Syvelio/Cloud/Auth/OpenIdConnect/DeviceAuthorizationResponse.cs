/*
 * JSON body returned when a device-code login starts; UserCode is shown to the user and DeviceCode
 * is posted back on every poll.
 */
using System;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Auth.OpenIdConnect
{
    [Serializable]
    public class DeviceAuthorizationResponse
    {
        [JsonPropertyName("device_code")]
        public string DeviceCode { get; set; }

        [JsonPropertyName("user_code")]
        public string UserCode { get; set; }

        [JsonPropertyName("verification_uri")]
        public string VerificationUri { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresInSeconds { get; set; }

        /// <summary>
        /// Seconds between polls; a body without it deserializes to 0, so polls follow each other
        /// with no wait.
        /// </summary>
        [JsonPropertyName("interval")]
        public int DesiredPollingRateSeconds { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
