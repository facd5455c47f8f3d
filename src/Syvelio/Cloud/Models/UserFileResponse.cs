/*
 * Describes a user file as returned by the cloud: its name, content type, size, transfer URL and
 * readiness flag, plus the ids of the scenarios and room containers it is linked to.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Models;

[System.Serializable]
public class UserFileResponse: IdentifiableCloudObject
{
	[JsonPropertyName("displayName")]
	public string DisplayName { get; set; }

	[JsonPropertyName("contentType")]
	public string ContentType { get; set; }

	/// <summary>
	/// The size arrives in kilobytes as a float, so a value of 1.5 means one and a half kilobytes,
	/// not bytes.
	/// </summary>
	[JsonPropertyName("sizeKilobytes")]
	public float SizeKilobytes { get; set; }

	[JsonPropertyName("transferUrl")]
	public string TransferUrl { get; set; }

	[JsonPropertyName("isReadyForTransfer")]
	public bool IsReadyForTransfer { get; set; }

	/// <summary>
	/// Both id lists start empty, so they stay non-null when the JSON omits them.
	/// </summary>
	[JsonPropertyName("scenarioIds")]
	public IList<string> ScenarioIds { get; set; } = new List<string>();

	[JsonPropertyName("roomContainerIds")]
	public IList<string> RoomContainerIds { get; set; } = new List<string>();

	[JsonPropertyName("isPrivate")]
	public bool IsPrivate { get; set; }

	[JsonPropertyName("createdBy")]
	public string CreatedBy { get; set; }
}
