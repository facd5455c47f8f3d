/*
 * Keeps in-memory state about the local player for the rest of the program, with a setter and a
 * getter for each value. The Try getters return false, with an empty or null result, when nothing
 * usable is stored. The current session mode drives several values: an online mode also records
 * the room and container IDs, and the room ID and room name are read from the mode's type. Joining
 * and leaving go through NotifyLocalPlayerJoinSession and ClearLocalPlayerSessionInfo, which
 * update state before raising the matching event.
 */
using Godot;
using Syvelio.Cloud.Models;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation.Observability;
using Syvelio.Settings.Player;
using System.Diagnostics.CodeAnalysis;

namespace Syvelio.Foundation;

/// <summary>
/// Holds and manages information about the local player, such as its name and the current session.
/// This is not auth related, as much as it is local player info.
/// </summary>
public class LocalPlayerInfoService(ILocalPlayerSettingsService localPlayerSettings) : ILocalPlayerInfoService
{
    public event LocalPlayerJoinSessionEventHandler? OnLocalPlayerJoinSession;
    public event LocalPlayerLeaveSessionEventHandler? OnLocalPlayerLeaveSession;

    /// <summary>
    /// Starts as SessionMode.None, and ClearSelectedRoom sets it back to that value.
    /// </summary>
    private SessionMode _sessionMode = SessionMode.None;
    string? _name;
    string? _id;
    /// <summary>
    /// The last joined room and container IDs are not reset when the session is cleared, so they
    /// still hold the last online room after leaving.
    /// </summary>
    string? _lastJoinedRoomId;
    string? _lastJoinedRoomContainerId;
    Node3D? _spawnPoint;
    UserRole _userRole;
    string? _lastSpawnPointGroup;
    DeviceDetails? _deviceDetails;

    public void SetName(string name)
    {
        Log.Write($"Updating local player name from ´{_name}´ to '{name}'.", LogLevel.Debug);
        _name = name;
    }

    public bool TryGetName(out string name)
    {
        // A non-empty stored CustomName setting takes precedence over the name given to SetName,
        // and an empty one falls through. For example, a setting of "X" with _name "Y" yields "X",
        // while a setting of "" yields "Y".
        if (localPlayerSettings.HasKey("CustomName"))
        {
            string? customName = localPlayerSettings.GetString("CustomName");

            if (!string.IsNullOrEmpty(customName))
            {
                name = customName;
                return true;
            }
        }

        if (string.IsNullOrEmpty(_name))
        {
            name = string.Empty;
            return false;
        }
        else
        {
            name = _name;
            return true;
        }
    }

    public void SetId(string id)
    {
        Log.Write($"Updating local player ID from ´{_id}´ to '{id}'.", LogLevel.Debug);
        _id = id;
    }

    public bool TryGetId(out string id)
    {
        if (string.IsNullOrEmpty(_id))
        {
            id = string.Empty;
            return false;
        }
        else
        {
            id = _id;
            return true;
        }
    }

    public void SetSessionMode(SessionMode sessionMode)
    {
        Log.Write(
            $"Updating local player Session Mode from ´{_sessionMode.GetType().Name}´ to '{sessionMode.GetType().Name}'.",
            LogLevel.Debug);
        _sessionMode = sessionMode;
        // Only an online mode carries room IDs, so any other mode leaves the previously recorded
        // room and container IDs in place.
        if (_sessionMode is SessionModeOnline sessionModeOnline)
        {
            SetLastJoinedRoomId(sessionModeOnline.RoomId);
            _lastJoinedRoomContainerId = sessionModeOnline.RoomContainerId;
        }
    }

    public SessionMode GetSessionMode() => _sessionMode;

    public bool TryGetSelectedRoomId(out string roomId)
    {
        // Only SessionModeOnline has a room ID, so direct and LAN host modes return false and set
        // the out value to null rather than empty.
        if (_sessionMode is SessionModeOnline sessionModeWithRoomInfo)
        {
            roomId = sessionModeWithRoomInfo.RoomId;
            return true;
        }

        roomId = null!;
        return false;
    }

    /// <summary>
    /// Set the last room a player joined.
    /// </summary>
    /// <param name="roomId"></param>
    /// <remarks>
    /// This is used to determine which client should become host on a headless device.
    /// </remarks>
    public void SetLastJoinedRoomId(string roomId)
    {
        _lastJoinedRoomId = roomId;
    }

    public bool TryGetLastJoinedRoomId(out string roomId)
    {
        if (string.IsNullOrEmpty(_lastJoinedRoomId))
        {
            roomId = string.Empty;
            return false;
        }
        else
        {
            roomId = _lastJoinedRoomId;
            return true;
        }
    }

    public bool TryGetLastJoinedRoomContainerId(out string roomContainerId)
    {
        if (string.IsNullOrEmpty(_lastJoinedRoomContainerId))
        {
            roomContainerId = string.Empty;
            return false;
        }
        else
        {
            roomContainerId = _lastJoinedRoomContainerId;
            return true;
        }
    }

    public bool TryGetSelectedRoomName([NotNullWhen(true)] out string? roomName)
    {
        // Matches every mode derived from SessionModeWithCrossRoomFeatures, so online, direct and
        // LAN host sessions all report a name. A LAN host always yields "Default".
        if (_sessionMode is SessionModeWithCrossRoomFeatures sessionModeWithRoomInfo)
        {
            roomName = sessionModeWithRoomInfo.RoomName;
            return true;
        }

        roomName = null;
        return false;
    }

    private void ClearSelectedRoom()
    {
        Log.Write("Clearing local player room id and name.", LogLevel.Debug);
        // Only the session mode is reset here, and the room IDs, spawn point and other fields keep
        // their values.
        _sessionMode = SessionMode.None;
    }

    public void NotifyLocalPlayerJoinSession(SessionMode sessionMode)
    {
        // The mode is stored before the event fires, so handlers that call GetSessionMode or the
        // room getters already see the new session.
        SetSessionMode(sessionMode);
        OnLocalPlayerJoinSession?.Invoke(sessionMode);
    }

    public void ClearLocalPlayerSessionInfo()
    {
        // Clearing happens first, so leave handlers already observe SessionMode.None.
        ClearSelectedRoom();
        OnLocalPlayerLeaveSession?.Invoke();
    }

    public void SetSpawnPoint(Node3D spawnPoint)
    {
        _spawnPoint = spawnPoint;
    }

    /// <summary>
    /// Returns the last node passed to SetSpawnPoint, because nothing in this class clears it.
    /// </summary>
    public bool TryGetSpawnPoint([NotNullWhen(true)] out Node3D? spawnPoint)
    {
        if (_spawnPoint is null)
        {
            spawnPoint = null;
            return false;
        }

        spawnPoint = _spawnPoint;
        return true;
    }

    public void SetUserRole(UserRole userRole)
    {
        Log.Write($"Updating local player role to '{userRole}'.", LogLevel.Debug);
        _userRole = userRole;
    }

    /// <summary>
    /// Returns the enum's default value until SetUserRole is called.
    /// </summary>
    public UserRole GetUserRole() => _userRole;

    public void SetLastSpawnPointGroup(string spawnPointGroup)
    {
        _lastSpawnPointGroup = spawnPointGroup;
    }

    public bool TryGetLastSpawnPointGroup(out string spawnPointGroup)
    {
        if (string.IsNullOrEmpty(_lastSpawnPointGroup))
        {
            spawnPointGroup = string.Empty;
            return false;
        }

        spawnPointGroup = _lastSpawnPointGroup;
        return true;
    }

    public void SetDeviceDetails(DeviceDetails deviceDetails)
    {
        _deviceDetails = deviceDetails;
    }

    public bool TryGetDeviceDetails(out DeviceDetails deviceDetails)
    {
        if (_deviceDetails is null)
        {
            deviceDetails = null;
            return false;
        }
        else
        {
            deviceDetails = _deviceDetails;
            return true;
        }
    }
}
