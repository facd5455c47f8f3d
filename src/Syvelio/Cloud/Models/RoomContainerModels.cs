/*
 * Shapes the room container records sent to and read from the cloud; the response implements
 * IResponseWithTags, so SharedTagUtils can check its tags against this app's engine project.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Models
{
    [Serializable]
    public class RoomContainerResponse : IdentifiableCloudObject, IResponseWithTags
    {
        [JsonPropertyName("createdByName")]
        public string? CreatedByName { get; set; }

        [JsonPropertyName("roomName")]
        public string RoomName { get; set; } = null!;

        [JsonPropertyName("appVersion")] 
        public string AppVersion { get; set; } = null!;

        [JsonPropertyName("roomPin")]
        public string? RoomPin { get; set; }


        [JsonPropertyName("scenarioIds")]
        public IList<string> ScenarioIds { get; set; } = new List<string>();

        [JsonPropertyName("tags")]
        public Dictionary<string, string> Tags { get; set; } = new();
    }

    public class CreateRoomContainerRequest
    {
        [JsonPropertyName("roomName")]
        public string RoomName { get; set; }

        [JsonPropertyName("appVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// Has no setter and always reads false, so every create request is sent unlocked.
        /// </summary>
        [JsonPropertyName("isLocked")]
        public bool IsLocked { get => false; }

        /// <summary>
        /// The constructor does not set this, so it is serialized as null unless the caller assigns
        /// a list.
        /// </summary>
        [JsonPropertyName("scenarioIds")]
        public IList<string> ScenarioIds { get; set; }
        
        [JsonPropertyName("createdByName")]
        public string? CreatedByName { get; set; }

        [JsonPropertyName("tags")]
        public Dictionary<string, string> Tags { get; set; } = new();

        /// <summary>
        /// Only the name and app version are required; tags start empty and the creator name stays
        /// null until set.
        /// </summary>
        public CreateRoomContainerRequest(string roomName, string appVersion)
        {
            RoomName = roomName;
            AppVersion = appVersion;
        }
    }
}
