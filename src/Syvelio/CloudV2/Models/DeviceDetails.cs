/*
 * Holds the device details returned by the device endpoints, mapped to camelCase JSON names. Every
 * string defaults to empty, so a field missing from the JSON is an empty string rather than null.
 */
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.CloudV2.Models;

public class DeviceDetails : IdentifiableCloudObject
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = "";

    [JsonPropertyName("organizationId")]
    public string OrganizationId { get; init; } = "";

    [JsonPropertyName("organizationName")]
    public string OrganizationName { get; init; } = "";

    [JsonPropertyName("playerName")]
    public string PlayerName { get; init; } = "";

    [JsonPropertyName("playerExternalId")]
    public string PlayerExternalId { get; init; } = "";
}
