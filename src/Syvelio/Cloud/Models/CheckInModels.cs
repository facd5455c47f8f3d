/*
 * Models a check-in call: the request carries an origin string, "godot" unless the caller passes
 * another, and the response returns that origin on top of what IdentifiableCloudObject supplies.
 */
using System;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Models
{
    public class CheckInPostRequest
    {
        [JsonPropertyName("origin")]
        public string Origin { get; set; }

        public CheckInPostRequest(string origin = "godot")
        {
            Origin = origin;
        }
    }

    [Serializable]
    public class CheckInResponse : IdentifiableCloudObject
    {
        [JsonPropertyName("origin")] public string Origin { get; set; }
    }
}
