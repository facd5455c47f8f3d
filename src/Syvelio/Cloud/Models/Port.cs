using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models;

/// <summary>
/// One port a room server listens on.
/// </summary>
[System.Serializable]
public class Port
{
	[JsonPropertyName("number")]
	public int Number { get; set; }

	[JsonPropertyName("protocol")]
	public ProtocolType Protocol { get; set; }
}
