using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using Syvelio.Cloud.Models;
using Syvelio.Lobby.ViewModels;

namespace Syvelio.Session;

/// <summary>
/// Interface for accessing sessions and their rooms in the cloud.
/// </summary>
public interface ISessionService
{
    /// <summary>
    /// The room name used for a session's main room, as opposed to its breakout rooms.
    /// </summary>
    const string DefaultRoomName = "Default";
    
    /// <summary>
    /// Get the default room instance
    /// </summary>
    /// <param name="roomContainerId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<RoomInstanceResponse> GetDefaultRoomInstance(string roomContainerId, CancellationToken cancellationToken = default);


    /// <summary>
    /// Get breakout rooms belonging to a session
    /// </summary>
    /// <param name="roomContainerId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<List<RoomInstanceResponse>> GetRoomInstancesInSession(string roomContainerId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Create a breakout room instance in session
    /// </summary>
    /// <param name="roomContainerId"></param>
    /// <param name="scenarioId"></param>
    /// <param name="roomName"></param>
    /// <param name="sceneUid"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<RoomInstanceResponse> CreateBreakoutRoomInstanceInSession(string roomContainerId, string scenarioId, string roomName, string sceneUid, CancellationToken cancellationToken);
    
    /// <summary>
    /// Get the container, the combination of default room and its breakout rooms by user provided pin.
    /// </summary>
    /// <param name="roomPin"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<RoomContainerResponse> GetRoomContainerByPin(string roomPin, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get a room server to a room instance.
    /// </summary>
    /// <param name="roomInstanceId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<RoomServerResponse> JoinHostedRoomServer(string roomInstanceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the scenario of a session
    /// </summary>
    /// <param name="roomInstance"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ScenarioResponse> GetScenario(RoomInstanceResponse roomInstance, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the version of a scenario
    /// </summary>
    /// <param name="roomInstance"></param>
    /// <param name="scenario"></param>
    /// <returns></returns>
    ScenarioVersion GetScenarioVersion(RoomInstanceResponse roomInstance, ScenarioResponse scenario);

    /// <summary>
    /// Get all sessions shared in the cloud.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<List<RoomContainerResponse>> GetAllValidSessions(CancellationToken cancellationToken);

    /// <summary>
    /// Get a list of registered scenarios in the cloud compatible with this client.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<List<ScenarioResponse>> GetCompatibleScenarios(CancellationToken cancellationToken);

    /// <summary>
    /// Create and share a session in the cloud.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="scenario"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<RoomContainerResponse> CreateSessionWithDefaultInstance(string name, ScenarioResponse scenario, string language,
        CancellationToken cancellationToken);

    /// <summary>
    /// Create and request to share a session in the cloud.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="scenario"></param>
    /// <returns></returns>
    CreateRoomContainerRequest CreateValidatedRoomContainerRequest(string sessionName,
        string createdByName, ScenarioResponse scenario, string projectId, string appVersion, string sessionLanguage);

    /// <summary>
    /// Delete a session on the cloud
    /// </summary>
    /// <param name="roomContainerId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task DeleteSession(string roomContainerId, CancellationToken cancellationToken);

    /// <summary>
    /// Cards for the lobby view, built from cloud session data.
    /// </summary>
    Task<List<WorkspaceCardViewModel>> GetWorkspaceCardsData(CancellationToken cancellationToken);

    /// <summary>
    /// True while a requested room server is not yet ready. Callers can use it to keep a waiting
    /// state on screen.
    /// </summary>
    bool IsWaitingForServerToBeReady();
    
     /// <summary>
     /// Gets RoomContainer Response by Id
     /// </summary>
     /// <param name="roomContainerId"></param>
     /// <returns></returns>
     public Task<RoomContainerResponse> GetRoomContainerById(string roomContainerId);

     /// <summary>
     /// Gets RoomInstance Response by Id
     /// </summary>
     /// <param name="roomInstanceId"></param>
     /// <param name="cancellationToken"></param>
     /// <returns></returns>
     public Task<RoomInstanceResponse> GetRoomInstanceById(string roomInstanceId, CancellationToken cancellationToken);

    /// <summary>
    /// The scenarios this client can join. It is a read-only view.
    /// </summary>
    IReadOnlyList<ScenarioInfo> JoinableScenarios { get; }
}
