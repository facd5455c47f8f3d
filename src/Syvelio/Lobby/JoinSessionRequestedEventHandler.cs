/*
 * Delegate for a join request that carries the scenario scene path, address, port and session
 * mode.
 */
using Syvelio.Foundation;

namespace Syvelio.Lobby;

public delegate void JoinSessionRequestedEventHandler(string scenarioScenePath, string ip, int port, SessionModeWithCrossRoomFeatures sessionMode);
