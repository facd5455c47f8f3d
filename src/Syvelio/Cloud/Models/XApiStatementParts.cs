/*
 * Plain data classes that System.Text.Json maps to the actor, account, verb, object and result
 * parts of a statement through their JsonPropertyName attributes.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models;

/// <summary>
/// The parts of an XApiStatement, named as in the xAPI specification.
/// </summary>
public class XApiActor
{
	[JsonPropertyName("objectType")]
	public string ObjectType { get; set; }

	[JsonPropertyName("name")]
	public string Name { get; set; }

	[JsonPropertyName("account")]
	public XApiAccount Account { get; set; }
}

public class XApiAccount
{
	[JsonPropertyName("name")]
	public string Name { get; set; }

	[JsonPropertyName("homePage")]
	public string HomePage { get; set; }
}

public class XApiVerb
{
	[JsonPropertyName("id")]
	public string Id { get; set; }

	/// <summary>
	/// Serialized as a JSON object whose keys and texts are whatever strings the caller adds.
	/// </summary>
	[JsonPropertyName("display")]
	public Dictionary<string, string> Display { get; set; }
}

public class XApiObject
{
	/// <summary>
	/// An object built without setting ObjectType still serializes with the type "Activity".
	/// </summary>
	[JsonPropertyName("objectType")]
	public string ObjectType { get; set; } = "Activity";

	[JsonPropertyName("id")]
	public string Id { get; set; }

	[JsonPropertyName("definition")]
	public XApiObjectDefinition Definition { get; set; }
}

public class XApiResult
{
	[JsonPropertyName("score")]
	public XApiScore Score { get; set; }

	/// <summary>
	/// Success and Completion are nullable, so an unset value stays distinct from false.
	/// </summary>
	[JsonPropertyName("success")]
	public bool? Success { get; set; }

	[JsonPropertyName("completion")]
	public bool? Completion { get; set; }
}
