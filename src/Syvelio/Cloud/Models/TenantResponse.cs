/*
 * Tenant record: the JSON "displayName" becomes Name, with Id and CreatedAt inherited.
 */
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Models;

[System.Serializable]
public class TenantResponse : IdentifiableCloudObject
{
	[JsonPropertyName("displayName")]
	public string Name { get; set; }
}
