/*
 * Holds one event per kind of app notice and one method per event that raises it with the caller's
 * arguments, so publishers call methods and subscribers attach to events without referring to each
 * other. Each raise uses ?.Invoke, so calling a method that has no subscriber does nothing.
 * Handlers run synchronously on the caller's thread.
 */
using System;
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Session;
using Syvelio.UI.Pointer;

namespace Syvelio.Foundation;

/// <summary>
/// The app-wide event bus: each method raises the matching event.
/// </summary>
public class AppEventService : IAppEventService
{
    public event Action<SessionEndedReason>? OnSessionEnded;
    public event OnInteractionChanged? OnInteractionStarted;
    public event OnInteractionChanged? OnInteractionEnded;
    public event Action? OnScenarioLoaded;
    public event Action? OnLobbyLoaded;
    public event Action? OnExitToLobbyRequested;
    public event ChangeToRoomRequest? OnChangeToRoomRequested;
    public event OnHostAndJoinLanSessionRequested? OnHostAndJoinLanSessionRequested;
    public event OnJoinLanSessionRequested? OnJoinLanSessionRequested;
    public event Action? OnQuitAppRequested;
    public event Action? OnResetToStart;
    /// <summary>
    /// A handler receives the user id, position, rotation and whether the player was on a VR
    /// platform, in that order.
    /// </summary>
    public event Action<string, Vector3, Vector3, bool>? OnPlayerLeftSendRejoinData;
    public event Action<bool, LaserPointerTypes>? OnToggleRemoteLaserPointer;
    public event Action<Vector3, Vector3, bool>? OnTeleportButtonPressed;
    public event Action<float>? OnRotationNudgeIntent;
    public event Action<StringName>? OnTeleportToSpawnPointGroupInCurrentRoom;
    public event Action? OnCrossRoomCompatibilityCheckFailed;

    public void SessionEnded(SessionEndedReason reason) => OnSessionEnded?.Invoke(reason);

    /// <summary>
    /// The methods OnInteractionStart and OnInteractionEnd raise the events OnInteractionStarted
    /// and OnInteractionEnded; subscribers attach to the events.
    /// </summary>
    public void OnInteractionStart(RemoteInteractor remoteInteractor) => OnInteractionStarted?.Invoke(remoteInteractor);

    public void OnInteractionEnd(RemoteInteractor remoteInteractor) => OnInteractionEnded?.Invoke(remoteInteractor);

    public void ExitToLobby() => OnExitToLobbyRequested?.Invoke();

    /// <summary>
    /// The request delegate receives the room name and the spawn point group, in that order.
    /// </summary>
    public void ChangeToRoom(string roomName, StringName desiredSpawnPointGroup) =>
        OnChangeToRoomRequested?.Invoke(roomName, desiredSpawnPointGroup);

    public void HostAndJoinLanSession(string sessionTitle, string scenarioPath) =>
        OnHostAndJoinLanSessionRequested?.Invoke(sessionTitle, scenarioPath);

    public void JoinLanSession(string creatorIp, string scenarioPath) =>
        OnJoinLanSessionRequested?.Invoke(creatorIp, scenarioPath);

    public void QuitApp() => OnQuitAppRequested?.Invoke();

    public void ResetToStart() => OnResetToStart?.Invoke();

    public void ScenarioLoaded() => OnScenarioLoaded?.Invoke();

    public void LobbyLoaded() => OnLobbyLoaded?.Invoke();

    /// <summary>
    /// Callers that omit pointerTypes raise the event with LaserPointerTypes.PC.
    /// </summary>
    public void ToggleRemoteLaserPointer(bool isVisible, LaserPointerTypes pointerTypes = LaserPointerTypes.PC) =>
        OnToggleRemoteLaserPointer?.Invoke(isVisible, pointerTypes);

    public void PlayerLeftSendRejoinData(string userId, Vector3 position, Vector3 rotation, bool isPlatformVr) =>
        OnPlayerLeftSendRejoinData?.Invoke(userId, position, rotation, isPlatformVr);

    /// <summary>
    /// The event carries the arguments in the same order: position, rotation, then the no-offset
    /// flag.
    /// </summary>
    public void TeleportButtonPressed(Vector3 globalPosition, Vector3 globalRotatation, bool noOffset) =>
        OnTeleportButtonPressed?.Invoke(globalPosition, globalRotatation, noOffset);

    public void RotationNudgeIntent(float degrees) => OnRotationNudgeIntent?.Invoke(degrees);

    /// <summary>
    /// roomName is not passed on; subscribers get only the spawn point group.
    /// </summary>
    public void TeleportToSpawnPointGroup(string roomName, StringName spawnPointGroup) =>
        OnTeleportToSpawnPointGroupInCurrentRoom?.Invoke(spawnPointGroup);

    public void CrossRoomCompatibilityCheckFailed() => OnCrossRoomCompatibilityCheckFailed?.Invoke();
}
