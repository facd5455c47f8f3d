using System;
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Session;
using Syvelio.UI.Pointer;

namespace Syvelio.Foundation;

/// <summary>
/// Raised when a remote player starts or ends an interaction with an item.
/// </summary>
public delegate void OnInteractionChanged(RemoteInteractor remoteInteractor);

/// <summary>
/// Asks to move to a named room and to spawn in the given spawn point group there.
/// </summary>
public delegate void ChangeToRoomRequest(string roomName, StringName desiredSpawnPointGroup);

public delegate void OnHostAndJoinLanSessionRequested(string sessionTitle, string scenarioPath);

public delegate void OnJoinLanSessionRequested(string creatorIp, string scenarioPath);

/// <summary>
/// Central event bus for app-wide events; each method raises the matching event.
/// </summary>
public interface IAppEventService {
    // Invoked when any remote player's session ends, host or player
    event Action<SessionEndedReason> OnSessionEnded;

    // Invoked when the first remote player starts interacting with an interactable item
    event OnInteractionChanged OnInteractionStarted;

    // Invoked when the last remote player ends interaction with an interactable item
    event OnInteractionChanged OnInteractionEnded;

    // Invoked when a scenario has finished loading
    event Action OnScenarioLoaded;

    // Invoked when the lobby has finished loading
    event Action OnLobbyLoaded;

    // Invoked by IExitToLobbyInteractable to indicate that the session is over and we're returning to the lobby.
    event Action OnExitToLobbyRequested;

    // Invoked by IExitToLobbyInteractable to restart the session in a room different from the default one.
    event ChangeToRoomRequest OnChangeToRoomRequested;

    // Invoked by IWireframeBarWindowUI buttons to host and join a LAN session
    event OnHostAndJoinLanSessionRequested OnHostAndJoinLanSessionRequested;

    // Invoked by IWireframeBarWindowUI buttons to join a LAN session using a specific IP address
    event OnJoinLanSessionRequested OnJoinLanSessionRequested;

    // Invoked by UI buttons to request the application to quit
    event Action OnQuitAppRequested;

    // Invoked by the host to reset the session to the start of the scenario
    event Action OnResetToStart;

    // Invoked when a player leaves the session with userId, globalTransform, isPlatformVr from last full update
    event Action<string, Vector3, Vector3, bool> OnPlayerLeftSendRejoinData;

    // Invoked by glasses toggle to show/hide remote laser pointers
    event Action<bool, LaserPointerTypes> OnToggleRemoteLaserPointer;
    
    // Invoked when the teleport button is pressed on the PC wireframe gui
    event Action<Vector3, Vector3, bool> OnTeleportButtonPressed;

    // Invoked when the rotation nudge button is pressed
    event Action<float> OnRotationNudgeIntent;
    
    /// <summary>
    /// Moves the player to a spawn point group in the room they are already in.
    /// </summary>
    event Action<StringName> OnTeleportToSpawnPointGroupInCurrentRoom;
    
    /// <summary>
    /// Raised when a cross-room compatibility check fails.
    /// </summary>
    event Action OnCrossRoomCompatibilityCheckFailed;

    void SessionEnded(SessionEndedReason reason);
    void OnInteractionStart(RemoteInteractor remoteInteractor);
    void OnInteractionEnd(RemoteInteractor remoteInteractor);
    void ExitToLobby();
    void ChangeToRoom(string roomName, StringName desiredSpawnPointGroup);
    void HostAndJoinLanSession(string sessionTitle, string scenarioPath);
    void JoinLanSession(string creatorIp, string scenarioPath);
    void QuitApp();
    void ResetToStart();
    void ScenarioLoaded();
    void LobbyLoaded();
    void ToggleRemoteLaserPointer(bool isVisible, LaserPointerTypes pointerTypes = LaserPointerTypes.PC);
    void PlayerLeftSendRejoinData(string userId, Vector3 position, Vector3 rotation, bool isPlatformVr);
    /// <summary>
    /// When noOffset is true the target transform is used as given.
    /// </summary>
    void TeleportButtonPressed(Vector3 globalPosition, Vector3 globalRotatation, bool noOffset);
    void RotationNudgeIntent(float degrees);
    /// <summary>
    /// Takes a room name, but the event it raises carries only the spawn point group.
    /// </summary>
    void TeleportToSpawnPointGroup(string roomName, StringName spawnPointGroup);
    void CrossRoomCompatibilityCheckFailed();
}
