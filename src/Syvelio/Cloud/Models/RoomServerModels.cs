/*
 * Defines the JSON contracts for room server calls: one response type with helpers over its port
 * list, and request types that each name a room instance. Hosting settings are subclasses of an
 * empty abstract base; JoinRoomServerRequest inspects the runtime subclass and fills the one
 * matching property, so the serialized body carries that configuration and leaves the other null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models;

[System.Serializable]
public class RoomServerResponse : Base.IdentifiableCloudObject
{
	[JsonPropertyName("roomInstanceId")]
	public string RoomInstanceId { get; set; }

	[JsonPropertyName("status")]
	public RoomServerStatus Status { get; set; }

	[JsonPropertyName("activeUserCount")]
	public int ActiveUserCount { get; set; }

	[JsonPropertyName("ip")]
	public string Ip { get; set; }

	/// <summary>
	/// Starts as an empty list, so the port helpers have a list to search when the JSON omits
	/// "ports" or the object is built in code.
	/// </summary>
	[JsonPropertyName("ports")]
	public List<Port> Ports { get; set; } = new();


	/// <summary>
	/// returns wether the room is queued or starting
	/// </summary>
	public bool IsWaitingToStart()
	{
		// Queued and Starting both count as still coming up, and every other status returns
		// false.
		return this.Status switch
		{
			RoomServerStatus.Starting or RoomServerStatus.Queued => true,
			_ => false
		};
	}

	/// <summary>
	/// Picks the first UDP entry in Ports; when there is none, FirstOrDefault yields null and ?.
	/// turns that into a null port instead of throwing. Example: ports TCP 7000 then UDP 7777 give
	/// 7777.
	/// </summary>
	public int? GetGamePort()
	{
		return Ports.FirstOrDefault(port => port.Protocol == ProtocolType.Udp)?.Number;
	}

	/// <summary>
	/// Same lookup for the first TCP entry: with the ports above it returns 7000, and with only UDP
	/// entries it returns null.
	/// </summary>
	public int? GetCrossRoomPort()
	{
		return Ports.FirstOrDefault(port => port.Protocol == ProtocolType.Tcp)?.Number;
	}
}

public class JoinRoomServerRequest
{
	[JsonPropertyName("roomInstanceId")]
	public string RoomInstanceId { get; set; }

	[JsonPropertyName("playFabHostingConfiguration")]
	public PlayFabHostingConfiguration PlayFabHostingConfiguration { get; set; }

	[JsonPropertyName("agonesHostingConfiguration")]
	public AgonesHostingConfiguration AgonesHostingConfiguration { get; set; }

	/// <summary>
	/// Passing an AgonesHostingConfiguration sets AgonesHostingConfiguration and leaves
	/// PlayFabHostingConfiguration null, and the other way round.
	/// </summary>
	public JoinRoomServerRequest(string roomInstanceId, HostingConfiguration hostingConfiguration)
	{
		RoomInstanceId = roomInstanceId;

		// Type patterns dispatch on the runtime subclass; the two subclasses are siblings, so case
		// order does not matter, and any other subclass of HostingConfiguration reaches default
		// and throws ArgumentException naming its type.
		switch (hostingConfiguration)
		{
			case PlayFabHostingConfiguration playFabHostingConfiguration:
				this.PlayFabHostingConfiguration = playFabHostingConfiguration;
				break;
			case AgonesHostingConfiguration agonesHostingConfiguration:
				this.AgonesHostingConfiguration = agonesHostingConfiguration;
				break;
			default:
				throw new System.ArgumentException(
					"Hosting configuration not supported: " + hostingConfiguration.GetType().Name);
		}
	}
}

public class LeaveRoomServerRequest
{
	public LeaveRoomServerRequest(string roomInstanceId)
	{
		RoomInstanceId = roomInstanceId;
	}

	[JsonPropertyName("roomInstanceId")]
	public string RoomInstanceId { get; set; }
}

public class GetRoomServerStatusRequest
{
	/// <summary>
	/// required means an object initializer must set RoomInstanceId, or the code does not compile.
	/// </summary>
	[JsonPropertyName("roomInstanceId")]
	public required string RoomInstanceId { get; set; }
}

/// <summary>
/// Unlike JoinRoomServerRequest, this type has no constructor that chooses a configuration, so
/// callers set either hosting property themselves.
/// </summary>
public class AddRoomServerItemRequest
{
	[JsonPropertyName("roomInstanceId")]
	public required string RoomInstanceId { get; set; }

	[JsonPropertyName("playFabHostingConfiguration")]
	public PlayFabHostingConfiguration PlayFabHostingConfiguration { get; set; }

	[JsonPropertyName("agonesHostingConfiguration")]
	public AgonesHostingConfiguration AgonesHostingConfiguration { get; set; }
}

public class GetRoomServerHostRequest
{
	[JsonPropertyName("roomInstanceId")]
	public required string RoomInstanceId { get; set; }
}

public class AllocateRoomServerRequest
{
	[JsonPropertyName("roomInstanceId")]
	public required string RoomInstanceId { get; set; }
}

public class PlayFabHostingConfiguration : HostingConfiguration
{
	[JsonPropertyName("buildId")]
	public string BuildId { get; set; }
}

public class AgonesHostingConfiguration : HostingConfiguration
{
	/// <summary>
	/// Both image fields are required, so an instance cannot be created in code without a name and
	/// a tag.
	/// </summary>
	[JsonPropertyName("imageName")]
	public required string ImageName { get; set; }

	[JsonPropertyName("imageTag")]
	public required string ImageTag { get; set; }
}

/// <summary>
/// Empty base type; in this code it serves as the parameter type of the JoinRoomServerRequest
/// constructor, which accepts its two subclasses.
/// </summary>
public abstract class HostingConfiguration
{
}
