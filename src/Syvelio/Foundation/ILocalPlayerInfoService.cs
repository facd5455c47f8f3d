/*
 * Declares the local player's state store: name, id, session mode, role, room, spawn point and
 * device details. Values are written through set methods and read through Try getters, which
 * report whether a value exists. Session joining is announced through
 * NotifyLocalPlayerJoinSession.
 */
using System.Diagnostics.CodeAnalysis;
using Godot;
using Syvelio.Cloud.Models;
using Syvelio.CloudV2.Models;

namespace Syvelio.Foundation;

public delegate void LocalPlayerJoinSessionEventHandler(SessionMode sessionMode);

public delegate void LocalPlayerLeaveSessionEventHandler();

public interface ILocalPlayerInfoService {
    // Invoked by this.NotifyLocalPlayerJoinSession
    event LocalPlayerJoinSessionEventHandler OnLocalPlayerJoinSession;

    // Invoked by this.ClearLocalPlayerSessionInfo
    event LocalPlayerLeaveSessionEventHandler OnLocalPlayerLeaveSession;
    
    void SetName(string name);
    bool TryGetName(out string name);
    void SetId(string id);
    bool TryGetId(out string id);
    void SetSessionMode(SessionMode sessionMode);
    SessionMode GetSessionMode();
    /// <summary>
    /// The selected room id, selected room name and last joined room container id have Try getters
    /// but no setter in this interface.
    /// </summary>
    bool TryGetSelectedRoomId(out string roomId);
    void SetLastJoinedRoomId(string roomId);
    bool TryGetLastJoinedRoomId(out string roomId);
    bool TryGetLastJoinedRoomContainerId(out string roomContainerId);
    bool TryGetSelectedRoomName([NotNullWhen(true)] out string? roomName);
    void NotifyLocalPlayerJoinSession(SessionMode sessionMode);
    void ClearLocalPlayerSessionInfo();
    void SetSpawnPoint(Node3D spawnPoint);
    /// <summary>
    /// NotNullWhen(true) lets the compiler treat spawnPoint as non-null after a true return.
    /// </summary>
    bool TryGetSpawnPoint([NotNullWhen(true)] out Node3D? spawnPoint);
    void SetUserRole(UserRole userRole);
    UserRole GetUserRole();
    void SetLastSpawnPointGroup(string spawnPointGroup);
    bool TryGetLastSpawnPointGroup(out string spawnPointGroup);
    void SetDeviceDetails(DeviceDetails deviceDetails);
    bool TryGetDeviceDetails(out DeviceDetails deviceDetails);
}
