/*
 * Body for RoomInstanceEndpoint.Update, which PUTs to the collection path, so the target instance
 * is identified only by the id given to the constructor.
 */
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models;

public class UpdateRoomInstanceRequest
{
	[JsonPropertyName("id")]
	public string Id { get; set; }

	[JsonPropertyName("roomContainerId")]
	public string RoomContainerId { get; set; }

	[JsonPropertyName("scenarioId")]
	public string ScenarioId { get; set; }

	[JsonPropertyName("quantumRoomId")]
	public string SceneGuid { get; set; }

	/// <summary>
	/// Nullable, so leaving it unset differs from sending false.
	/// </summary>
	[JsonPropertyName("isDefault")]
	public bool? IsDefault { get; set; }

	[JsonPropertyName("roomName")]
	public string RoomName { get; set; }

	public UpdateRoomInstanceRequest(string id)
	{
		Id = id;
	}
}
