/*
 * Spawns and tracks one CrossRoomPlayer per peer. A peer calls RequestPresence, which sends an RPC
 * to the server (peer 1); the server calls Spawn with [sender id, player name, room name], and the
 * spawn function builds the node from that array on every peer. Each node is named after its peer
 * id and owned by that peer. Disconnect handlers remove entries from the id-keyed dictionary and
 * free nodes.
 */
using System.Collections.Generic;
using Godot;

namespace Syvelio.CrossRoom;

public partial class CrossRoomPlayerSpawner : MultiplayerSpawner
{
    /// <summary>
    /// Keyed by peer id; Add throws if the same peer is spawned twice without being removed first.
    /// </summary>
    private readonly Dictionary<int, CrossRoomPlayer> _players = new();

    /// <summary>
    /// We don't need a signal on the existence of the players because the player's node will be added/removed to the server's tree automatically.
    /// </summary>
    public IEnumerable<CrossRoomPlayer> Players => _players.Values;

    public CrossRoomPlayerSpawner()
    {
        Name = "CrossRoomPlayerSpawner";
        // "." makes spawned players children of this spawner, which is why the disconnect handlers
        // walk this node's own children.
        SpawnPath = ".";
    }

    public override void _EnterTree()
    {
        // Assigned on every peer, because replicated spawns call this function locally to rebuild
        // the node from the same parameters.
        SpawnFunction = Callable.From((Godot.Collections.Array spawnParams) => SpawnCrossRoomPlayer(spawnParams));

        Multiplayer.PeerDisconnected += RemovePeer;
        Multiplayer.ServerDisconnected += MultiplayerOnServerDisconnected;
    }

    private void RemovePeer(long id)
    {
        // Runs on every peer to keep the dictionary in step; only the server frees nodes, and
        // their removal then replicates to clients.
        _players.Remove((int) id);

        if (!Multiplayer.IsServer())
            return;

        foreach (var child in GetNode(SpawnPath).GetChildren())
        {
            // Frees every child owned by the departed peer, matched through the authority set in
            // SpawnCrossRoomPlayer.
            if (child.GetMultiplayerAuthority() == id)
                child.QueueFree();
        }
    }

    private void MultiplayerOnServerDisconnected()
    {
        foreach (var child in GetNode(SpawnPath).GetChildren())
        {
            child.QueueFree();
        }
        
        _players.Clear();
    }

    private Node SpawnCrossRoomPlayer(Godot.Collections.Array spawnParams)
    {
        // Indices follow the array order built in RequestPresenceRpc: 0 peer id, 1 player name, 2
        // room name; e.g. [5, "Ana", "Lobby"] yields node "5" owned by peer 5.
        int peer = spawnParams[0].AsInt32();
        string playerName = spawnParams[1].AsString();
        string roomName = spawnParams[2].AsString();

        CrossRoomPlayer crossRoom = new CrossRoomPlayer(playerName, roomName);
        crossRoom.SetName(peer.ToString());
        crossRoom.PeerId = peer;
        crossRoom.SetMultiplayerAuthority(peer, true);

        _players.Add(peer, crossRoom);

        return crossRoom;
    }

    public void RequestPresence(string playerName, string roomName)
    {
        // send the values to the server
        RpcId(1, MethodName.RequestPresenceRpc, playerName, roomName);
    }

    /// <summary>
    /// CallLocal lets the server request its own presence through the same path as clients.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void RequestPresenceRpc(string playerName, string roomName)
    {
        if (!Multiplayer.IsServer())
            return;

        int senderId = Multiplayer.GetRemoteSenderId();
        // Send event to server to spawn remote player for this specific client
        Spawn(new Godot.Collections.Array
        {
            senderId,
            playerName, 
            roomName
        });
    }

    public void ChangeRoom(string roomName)
    {
        // locally find our object and change it there
        int peerId = Multiplayer.GetUniqueId();
        // Changes only this peer's own entry; as its authority, the synchronizer replicates the
        // new RoomName to others.
        if (_players.TryGetValue(peerId, out var crossRoomPlayer))
        {
            crossRoomPlayer.RoomName = roomName;
        }
    }
}
