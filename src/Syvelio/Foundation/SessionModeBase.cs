using Godot;
using Syvelio.Cloud.Models;

namespace Syvelio.Foundation;

/// <summary>
/// How the local player is in a session: none, online through a room, direct, LAN host or offline.
/// </summary>
public abstract record SessionMode
{
    public static readonly SessionMode None = new SessionModeNone();

    public static SessionModeOnline Online(string roomContainerId, string crossRoomId, string roomId, string roomName,
        string language, string roomTitle, string joinCode, StringName desiredSpawnPointGroup, ScenarioResponse scenario)
        => new(roomContainerId, crossRoomId, roomId, roomName, language, roomTitle, joinCode, desiredSpawnPointGroup, scenario);

    public static SessionModeDirect Direct(string roomName, ServerInfo? crossRoomServer, StringName? desiredSpawnPointGroup = null)
        => new(roomName, crossRoomServer!, desiredSpawnPointGroup!);

    public static SessionModeLanHost LanHost(string sessionTitle) => new(sessionTitle);
}

/// <summary>
/// Not in a session.
/// </summary>
public sealed record SessionModeNone : SessionMode;

/// <summary>
/// A session in a named room, which can reach the other rooms of its cross-room session.
/// </summary>
public abstract record SessionModeWithCrossRoomFeatures(string RoomName, StringName? DesiredSpawnPointGroup) : SessionMode;
