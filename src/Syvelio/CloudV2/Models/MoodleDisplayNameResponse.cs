/*
 * Holds the display name returned for a username; it stays empty when the JSON lacks it.
 */
using System.Text.Json.Serialization;

namespace Syvelio.CloudV2.Models;

public class MoodleDisplayNameResponse
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = "";
}
