using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syvelio.Cloud.Models;

namespace Syvelio.Foundation;

/// <summary>
/// Reads how the app was launched, such as server ports and auto-join settings.
/// </summary>
public interface IAppLaunchContext {
    /// <summary>
    /// Determines whether or not we should launch with the game server and cross room server ports provided.
    /// </summary>
    /// <param name="gamePort">The game server port.</param>
    /// <param name="crossRoomPort">The cross room port.</param>
    /// <returns>A boolean indicating if ports are set.</returns>
    bool GetServerPorts(out int gamePort, out int crossRoomPort);

    /// <summary>
    /// If we are running the app as a game server, this will always return true.
    /// </summary>
    /// <returns></returns>
    bool IsUsingGameServerSdk();

    /// <summary>
    /// Determines if we should immediately join a session based on commandline argument flags
    /// </summary>
    /// <param name="scenarioScenePath"></param>
    /// <param name="gameServer"></param>
    /// <param name="crossRoomServer"></param>
    /// <param name="playerId"></param>
    /// <param name="userRole"></param>
    /// <returns></returns>
    bool ShouldImmediatelyJoinSession(
        out string scenarioScenePath, out ServerInfo gameServer, out ServerInfo? crossRoomServer, 
        out string playerId, out UserRole userRole);

    /// <summary>
    /// Returns the scenario to load when the app should join a local session at start.
    /// </summary>
    bool ShouldImmediatelyJoinLocalSession(out string scenarioScenePath);

    /// <summary>
    /// Whether the microphone is disabled due to a feature flag
    /// </summary>
    /// <returns></returns>
    bool IsMicrophoneForceDisabled();

    /// <summary>
    /// Determines whether we should immediately join the session; also provides the join code
    /// </summary>
    /// <param name="joinCode"></param>
    /// <returns></returns>
    bool ShouldImmediatelyJoinSessionViaJoinCode([NotNullWhen(true)] out string? joinCode);

    /// <summary>
    /// Determines whether the client should join an online session of a specific Scenario.
    /// </summary>
    /// <param name="scenarioUid">UID of the Scenario.</param>
    /// <returns>True if the client should immediately join an Online session of the given Scenario, false otherwise.</returns>
    bool ShouldJoinOnlineSession([NotNullWhen(true)] out string? scenarioUid);
    /// <summary>
    /// Maps each breakout room key to the server that hosts it.
    /// </summary>
    IDictionary<string, ServerInfo> GetBreakoutRooms();
}
