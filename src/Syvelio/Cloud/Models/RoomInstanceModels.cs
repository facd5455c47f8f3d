/*
 * Models room instances, each tying one room container to one scenario; the create request and the
 * response use the same JSON names, so a created instance reads back in the same shape.
 */
using System;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Models
{
    [Serializable]
    public class RoomInstanceResponse : IdentifiableCloudObject
    {
        [JsonPropertyName("roomContainerId")]
        public string RoomContainerId { get; set; } = null!;

        [JsonPropertyName("scenarioId")]
        public string ScenarioId { get; set; } = null!;

        [JsonPropertyName("isDefault")] 
        public bool IsDefault { get; set; }

        [JsonPropertyName("scenarioVersion")]
        public int? ScenarioVersion { get; set; } = null!;

        [JsonPropertyName("roomName")]
        public string? RoomName { get; set; } = null!;
        
        /// <summary>
        /// The JSON name differs from the property name, so renaming the property leaves the wire
        /// format unchanged, while changing the string changes the field both sent and read.
        /// </summary>
        [JsonPropertyName("quantumRoomId")]
        public string SceneUid { get; set; } = null!;
    }

    public class CreateRoomInstanceRequest
    {
        [JsonPropertyName("roomContainerId")]
        public string RoomContainerId { get; set; }

        [JsonPropertyName("scenarioId")]
        public string ScenarioId { get; set; }

        [JsonPropertyName("quantumRoomId")]
        public string SceneUid { get; set; }

        [JsonPropertyName("roomName")]
        public string RoomName { get; set; }

        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Nullable and not set by the constructor, so a request without it sends null for this
        /// field.
        /// </summary>
        [JsonPropertyName("scenarioVersion")] 
        public int? ScenarioVersion { get; set; }

        public CreateRoomInstanceRequest(string roomContainerId, string scenarioId, string sceneUid, string roomName)
        {
            RoomContainerId = roomContainerId;
            ScenarioId = scenarioId;
            SceneUid = sceneUid;
            RoomName = roomName;
        }
    }
}
