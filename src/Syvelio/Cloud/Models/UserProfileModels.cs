using System.Collections.Generic;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Models;

[System.Serializable]
public class UserProfileResponse : IdentifiableCloudObject
{
	[JsonPropertyName("name")]
	public string Name { get; set; }

	/// <summary>
	/// The user's role in each tenant, keyed by tenant id.
	/// </summary>
	[JsonPropertyName("tenantRoles")]
	public Dictionary<string, UserRole> TenantRoles { get; set; } = new();
}

public class UpdateUserProfileRequest
{
	[JsonPropertyName("fullName")]
	public string? FullName { get; set; }
}
