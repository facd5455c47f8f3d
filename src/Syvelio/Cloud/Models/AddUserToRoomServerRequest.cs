/*
 * Request body carrying one room instance id, serialized as JSON property "roomInstanceId".
 */
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models;

public class AddUserToRoomServerRequest
{
    [JsonPropertyName("roomInstanceId")]
    public required string RoomInstanceId { get; set; }
}
