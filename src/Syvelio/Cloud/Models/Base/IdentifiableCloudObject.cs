/*
 * Shared base for cloud records, mapping the JSON keys "id" and "createdAt"; Id is init-only, so
 * it is set only during construction or deserialization.
 */
using System;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models.Base;

public abstract class IdentifiableCloudObject
{
	[JsonPropertyName("id")]
	public string Id { get; init; }

	[JsonPropertyName("createdAt")]
	public DateTime CreatedAt { get; set; }

}
