/*
 * Holds the logout request and shapes whose keys follow the xAPI statement format: a statement
 * ties an actor, verb, object and result together, object definitions carry text per language, and
 * scores are optional numbers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models;

public class LogoutRequest
{
	public LogoutRequest(string deviceName)
	{
		DeviceName = deviceName;
	}

	[JsonPropertyName("deviceName")]
	public string DeviceName { get; set; }
}

public class XApiStatement
{
	[JsonPropertyName("actor")]
	public XApiActor Actor { get; set; }

	[JsonPropertyName("verb")]
	public XApiVerb Verb { get; set; }

	[JsonPropertyName("object")]
	public XApiObject Object { get; set; }

	[JsonPropertyName("result")]
	public XApiResult Result { get; set; }
}

public class XApiObjectDefinition
{
	/// <summary>
	/// Keys of these maps are language tags and values are the text in that language.
	/// </summary>
	[JsonPropertyName("name")]
	public Dictionary<string, string> Name { get; set; }

	[JsonPropertyName("description")]
	public Dictionary<string, string> Description { get; set; }
}

public class XApiScore
{
	/// <summary>
	/// All four scores are nullable, so a missing value stays null instead of reading as 0.
	/// </summary>
	[JsonPropertyName("scaled")]
	public double? Scaled { get; set; }

	[JsonPropertyName("raw")]
	public double? Raw { get; set; }

	[JsonPropertyName("min")]
	public double? Min { get; set; }

	[JsonPropertyName("max")]
	public double? Max { get; set; }
}

/// <summary>
/// Each identifier field is a list, so one agent record can carry several names, mailboxes or
/// accounts.
/// </summary>
public class XApiAgentResponse
{
	[JsonPropertyName("name")]
	public List<string> Name { get; set; }

	[JsonPropertyName("mbox")]
	public List<string> MBox { get; set; }

	[JsonPropertyName("mbox_sha1sum")]
	public List<string> MBoxSha1Sum { get; set; }

	[JsonPropertyName("openid")]
	public List<string> OpenId { get; set; }

	[JsonPropertyName("account")]
	public List<XApiAccount> Account { get; set; }

	/// <summary>
	/// Stays "Person" when the JSON omits objectType.
	/// </summary>
	[JsonPropertyName("objectType")]
	public string ObjectType { get; set; } = "Person";
}
