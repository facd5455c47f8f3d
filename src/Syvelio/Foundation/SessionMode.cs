using Godot;
using JetBrains.Annotations;
using Syvelio.Cloud.Models;
using System.Runtime.InteropServices;

namespace Syvelio.Foundation;

/// <summary>
/// Online session joined through a room; carries the room and container ids that SetSessionMode
/// records as the last joined room.
/// </summary>
[MustDisposeResource(false)] // The server disconnects when it's udp connection is closed.
[StructLayout(LayoutKind.Auto)]
public sealed record SessionModeOnline(
    string RoomContainerId,
    string CrossRoomId,
    string RoomId,
    string RoomName,
    string Language,
    string RoomTitle,
    string JoinCode,
    StringName DesiredSpawnPointGroup,
    ScenarioResponse Scenario
) : SessionModeWithCrossRoomFeatures(RoomName, DesiredSpawnPointGroup), ISessionModeWithLanguage;

/// <summary>
/// Session joined by connecting straight to a known cross-room server rather than through a room
/// listing.
/// </summary>
[MustDisposeResource(false)] // The server disconnects when it's udp connection is closed.
[StructLayout(LayoutKind.Auto)]
public sealed record SessionModeDirect(
    string RoomName,
    ServerInfo CrossRoomServer,
    StringName DesiredSpawnPointGroup
) : SessionModeWithCrossRoomFeatures(RoomName, DesiredSpawnPointGroup);

/// <summary>
/// Local network host always uses the room name "Default" and passes no desired spawn point group.
/// </summary>
[MustDisposeResource(false)] // The server disconnects when it's udp connection is closed.
[StructLayout(LayoutKind.Auto)]
public sealed record SessionModeLanHost(
    string SessionTitle
) : SessionModeWithCrossRoomFeatures("Default", null);
