/*
 * Defines the JSON contracts for scenarios: the response returned by the scenario endpoint, the
 * body for creating one, and the per-version record that both share. Several C# names differ from
 * their JSON keys, and two version fields are private, so only the serializer reads and writes
 * them through the named converters.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Utilities;

namespace Syvelio.Cloud.Models;

[System.Serializable]
public class ScenarioResponse : IdentifiableCloudObject, IResponseWithTags
{
	[JsonPropertyName("scenarioName")]
	public string ScenarioName { get; set; }

	/// <summary>
	/// The JSON key "isClassroom" fills IsJoinableFromLobby; renaming the property keeps the wire
	/// format, but changing the attribute breaks it.
	/// </summary>
	[JsonPropertyName("isClassroom")]
	public bool IsJoinableFromLobby { get; set; }

	[JsonPropertyName("restricted")]
	public bool Restricted { get; set; }

	[JsonPropertyName("courseId")]
	public string CourseId { get; set; }

	[JsonPropertyName("tags")]
	public Dictionary<string, string> Tags { get; set; } = new();

	[JsonPropertyName("versions")]
	public List<ScenarioVersion> Versions { get; set; } = new();
}

public class CreateScenarioRequest
{
	public CreateScenarioRequest(string scenarioName, List<ScenarioVersion> versions = null)
	{
		ScenarioName = scenarioName;
		// A null versions argument becomes an empty list, so Versions is never null right after
		// construction.
		Versions = versions ?? new List<ScenarioVersion>();
	}

	[JsonPropertyName("scenarioName")]
	public string ScenarioName { get; set; }

	[JsonPropertyName("versions")]
	public List<ScenarioVersion> Versions { get; set; }

	/// <summary>
	/// Nullable, so an unset value stays null and is distinct from false.
	/// </summary>
	[JsonPropertyName("isClassroom")]
	public bool? IsJoinableFromLobby { get; set; }

	[JsonPropertyName("tags")]
	public Dictionary<string, string> Tags { get; set; }
}

public class ScenarioVersion
{
	[JsonPropertyName("version")]
	public int Version { get; set; }

	/// <summary>
	/// JsonInclude lets the serializer reach this private property, while code outside
	/// ScenarioVersion cannot read it.
	/// </summary>
	[JsonPropertyName("scenarioType")]
	[JsonInclude]
	[JsonConverter(typeof(GracefulStringEnumConverter<ScenarioType>))]
	private ScenarioType ScenarioType { get; set; }

	[JsonPropertyName("appVersion")]
	public string AppVersion { get; set; }

	[JsonPropertyName("unityMapId")]
	public string SceneUid { get; set; }

	[JsonPropertyName("supportedPlatforms")]
	[JsonInclude]
	[JsonConverter(typeof(GracefulStringEnumListConverter<TargetPlatform>))]
	private IList<TargetPlatform> SupportedPlatforms { get; set; } = new List<TargetPlatform>();

	/// <summary>
	/// Defaults to true, so a version whose JSON lacks this key counts as supporting multiplayer.
	/// </summary>
	[JsonPropertyName("multiplayerIsSupported")]
	public bool MultiplayerIsSupported { get; set; } = true;

	[JsonPropertyName("languages")]
	public IReadOnlyList<string> Languages { get; set; } = new List<string>();
}
