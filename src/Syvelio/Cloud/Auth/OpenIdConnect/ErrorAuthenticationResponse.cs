using System;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Auth.OpenIdConnect
{
    /// <summary>
    /// Sent as the body response by an Auth endpoint when an authentication attempt failed.
    /// </summary>
    [Serializable]
    public class ErrorAuthenticationResponse
    {
        [JsonPropertyName("error")]
        public string ErrorTypeString { get; set; }

        [JsonPropertyName("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws on any string that is not a member name, so
        /// names must match the server's values exactly.
        /// </summary>
        [JsonIgnore]
        public DeviceCodeAuthenticationError ErrorType => 
            (DeviceCodeAuthenticationError)Enum.Parse(typeof(DeviceCodeAuthenticationError), ErrorTypeString);
        
        /// <summary>
        /// Indicates the polling endpoint did not receive a response about the device code activation. This is normal,
        /// and the client should continue to poll at the desired rate.
        /// </summary>
        public enum DeviceCodeAuthenticationError
        {
            authorization_pending,
            authorization_declined,
            bad_verification_code,
            expired_token
        }
    }
}
