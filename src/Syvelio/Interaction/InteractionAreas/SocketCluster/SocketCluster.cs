/*
 * Manages a set of sockets, each paired with a scene used to refill it. On every peer, _Ready
 * installs the socketable spawner's spawn function. Only on the server does it subscribe to each
 * socket's socket and desocket events. When any socket takes an interactable, the server spawns
 * the paired scene for each socket that is still empty and sockets the result. When any desocket
 * happens, the server removes every socketed interactable that no interactor holds. It desockets
 * the interactable, tells the other peers to free it by path, and frees it locally.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using System.Diagnostics.CodeAnalysis;

namespace Syvelio.Interaction.InteractionAreas.SocketCluster;

/// <summary>
/// Contains a group of sockets. On the server, fills the empty sockets whenever one is socketed, and removes
/// released socketed interactables on desocket.
/// Instantiates the socketable interactables based on the socket instances assigned.
/// </summary>
[GlobalClass]
public partial class SocketCluster : Node3D
{
    [Export] private MultiplayerSpawner _socketableSpawner;

    /// <summary>
    /// The keys are the sockets this cluster manages. Each value is the scene spawned to fill that
    /// socket, and only its ResourcePath goes over the network.
    /// </summary>
    [Export] 
    private Dictionary<Socket, PackedScene> _socketSocketablePairs = new();

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _socketableSpawner);

        // This is set before the server check because clients also run the spawn function when
        // they replicate a spawn.
        _socketableSpawner.SpawnFunction = Callable.From<Array, Node>(SpawnSocketables);

        if (!Multiplayer.IsServer())
        {
            return;
        }

        if (_socketSocketablePairs.Count == 0)
        {
            return;
        }

        foreach (var socket in _socketSocketablePairs.Keys)
        {
            socket.OnSocketInteractable += OnSocketServer;
            socket.OnDesocket += OnDesocketServer;
        }
    }

    private void OnSocketServer(Interactable interactable)
    {
        AssertionExceptionCustom.AssertNotNull(this, _socketableSpawner);

        foreach (var socket in _socketSocketablePairs.Keys)
        {
            // Filled sockets, including the one that just fired, are skipped. For example, with
            // three sockets where one has just been filled, the two empty ones each get a new
            // instance.
            if (socket.ServerSocketedInteractable == null)
            {
                // A missing or null scene leaves the value null, which takes the error branch
                // below.
                _socketSocketablePairs.TryGetValue(socket, out var socketableResourcePath);
                if (socketableResourcePath != null)
                {
                    var instantiatedSocketable =
                        _socketableSpawner.Spawn(new Array { socketableResourcePath.ResourcePath }) as Interactable;
                    if (instantiatedSocketable != null)
                    {
                        socket.ServerSocketInteractable(instantiatedSocketable);
                    }
                }
                else
                {
                    Log.Write(
                        $"Invalid socketable resource path assigned for socket: {socket.Name}",
                        LogLevel.Error);
                }
            }
        }
    }

    private void OnDesocketServer()
    {
        foreach (var socket in _socketSocketablePairs.Keys)
        {
            Interactable? socketedInteractable = socket.ServerSocketedInteractable;
            // IsInstanceValid covers both null and freed nodes. An interactable that an interactor
            // is holding, such as one just pulled out, is left alone.
            if (IsInstanceValid(socketedInteractable) && socketedInteractable.Interactor == null)
            {
                socket.ServerDesocketInteractable();
                // The path is taken before QueueFree so that clients can find the same node.
                NodePath socketableNodePath = socketedInteractable.GetPath();
                // Without CallLocal this goes only to the other peers; the server frees its own
                // copy on the next line.
                Rpc(MethodName.OnDesocketClient, socketableNodePath);
                
                socketedInteractable.QueueFree();
            }
        }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void OnDesocketClient(NodePath socketableNodePath)
    {
        // AnyPeer lets any peer send this RPC, so only calls from the server are honored.
        if (Multiplayer.GetRemoteSenderId() != MultiplayerPeer.TargetPeerServer)
        {
            return;
        }

        var socketedInteractable = GetNodeOrNull(socketableNodePath);
        // A node that is already gone on this client is ignored.
        socketedInteractable?.QueueFree();
    }
    
    private Node SpawnSocketables(Array spawnParams)
    {
        var path = spawnParams[0].AsString();
        var packed = GD.Load<PackedScene>(path);
        var instance = packed.Instantiate();
        // Each spawning peer computes the same suffix from the same scene, so the instances get
        // matching names.
        instance.Name = $"{instance.Name} (clone)";
        return instance;
    }

    public override void _ExitTree()
    {
        // This mirrors _Ready, where only the server subscribed.
        if (!Multiplayer.IsServer())
        {
            return;
        }

        if (_socketSocketablePairs.Count == 0)
        {
            return;
        }

        foreach (var socket in _socketSocketablePairs.Keys)
        {
            // Sockets may already be freed while the tree is torn down, so only valid ones are
            // unsubscribed.
            if (IsInstanceValid(socket))
            {
                socket.OnSocketInteractable -= OnSocketServer;
                socket.OnDesocket -= OnDesocketServer;
            }
        }
    }
}
