/*
 * Declares how a game server starts, reports readiness, shuts down, looks up ports by name, tracks
 * added and removed peer ids, and returns its hosting configuration.
 */
using Syvelio.Cloud.Models;

namespace Syvelio.Multiplayer;

public interface IGameServerSdkService
{
    void Start();
    
    bool Ready();
    
    bool Shutdown();
    
    int GetServerPort(string portName);

    void OnPlayerAdded(int peerId);

    void OnPlayerRemoved(int peerId);

    void OnCrossRoomPlayerAdded(int peerId);

    void OnCrossRoomPlayerRemoved(int peerId);

    HostingConfiguration GetHostingConfiguration();
}
