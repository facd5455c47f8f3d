/*
 * Builds remote player nodes from a spawn data array through Godot's MultiplayerSpawner custom
 * spawn function. On the server it also removes a departing peer's player after handing its last
 * pose to the app event service for rejoining. _EnterTree installs SpawnRemotePlayer as the spawn
 * function and subscribes to peer disconnects.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Player.Common;
using Syvelio.Player.VR;

namespace Syvelio.Session;

public partial class RemotePlayersSpawner : MultiplayerSpawner
{
    public override void _EnterTree()
    {
        // With a SpawnFunction set, Spawn(data) calls SpawnRemotePlayer with that data, and the
        // returned node is added under SpawnPath.
        base.SpawnFunction = Callable.From<Godot.Collections.Array, Node>(SpawnRemotePlayer);
        Multiplayer.PeerDisconnected += MultiplayerOnPeerDisconnected;
    }

    private void MultiplayerOnPeerDisconnected(long id)
    {
        // Only the server removes and records departed players; clients return at once.
        if (!Multiplayer.IsServer())
            return;
        
        // Find player with the given id:
        var playerNodes = GetNode(SpawnPath).GetChildren();
        foreach (var node in playerNodes)
        {
            // Player nodes are matched to the departing peer by multiplayer authority, which
            // SpawnRemotePlayer sets to the peer id.
            if(node.GetMultiplayerAuthority() != id)
                continue;
            
            // Save state in case the user rejoins:
            var player = node as RemotePlayer;
            if (player == null)
            {
                Log.Write($"{nameof(MultiplayerOnPeerDisconnected)}: Expected player node to be of type {nameof(RemotePlayer)}",
                    LogLevel.Error, LogContext.None, true);
                // A matching node that is not a RemotePlayer logs an error and ends the handler,
                // so later children are not checked and that node is not freed.
                return;
            }

            var userId = player.UserId;
            var playerPos = player.GlobalPosition;
            var playerRotation = player.GlobalRotation;
            var isVrPlayer = player is RemoteVrPlayer;
            // User id, position, rotation and the VR flag are read from the node and passed on
            // before it is queued for deletion.
            AppServiceLocator.Get<IAppEventService>().PlayerLeftSendRejoinData(userId, playerPos, playerRotation, isVrPlayer);
            node.QueueFree();
        }
    }

    /// <summary>
    /// spawnParams layout: [0] authority peer id, [1] scene path, [2] player name, [3] user id, [4]
    /// room name. The sender must use the same order.
    /// </summary>
    private Node SpawnRemotePlayer(Godot.Collections.Array spawnParams)
    {
        var remoteAuthId = spawnParams[0].AsInt32();
        var scenePath = spawnParams[1].AsString();
        var playerName = spawnParams[2].AsString();
        var userId = spawnParams[3].AsString();
        var roomName = spawnParams[4].AsString();
        
        // Initialize the remote player:
        var scene = ResourceLoader.Load<PackedScene>(scenePath, cacheMode: ResourceLoader.CacheMode.Reuse);
        var player = scene.Instantiate<RemotePlayer>();
        // Naming the node after the authority id gives it the same name on every peer, which
        // Godot's multiplayer relies on to match node paths.
        player.Name = remoteAuthId.ToString();
        player.SetMultiplayerAuthority(remoteAuthId);
        player.Setup(playerName, userId, roomName);
        return player;
    }
}
