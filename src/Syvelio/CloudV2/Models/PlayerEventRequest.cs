/*
 * Body of an analytics event post. Properties is a single string value rather than an object, and
 * the string fields have no defaults, so unset ones stay null.
 */
using System;
using System.Text.Json.Serialization;

namespace Syvelio.CloudV2.Models;

public class PlayerEventRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("eventType")]
    public string EventType { get; set; }
    [JsonPropertyName("properties")]
    public string Properties { get; set; }
    [JsonPropertyName("occurredAt")]
    public DateTimeOffset OccurredAt { get; set; }
}
