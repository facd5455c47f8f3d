/*
 * When the spawner interactable starts an interaction, the MultiplayerSpawner is asked to create
 * the configured scene at the spawner's global position, with the interacting remote interactor's
 * path as the third spawn parameter. SpawnInteractable rebuilds the node from those parameters and
 * records the interactor. OnSpawned then points that interactor's CarryRequest at the new
 * Interactable and sends SetDoneSpawning to the server. Only on the multiplayer authority,
 * _isSpawningCount is set to the peer count at spawn time and lowered by each SetDoneSpawning
 * call. OnSpawnerInteracted refuses to spawn again while the count is above zero.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Syvelio.Interaction.InteractableSpawner;

public partial class InteractableSpawner : Node
{
    [Export] private MultiplayerSpawner _multiplayerSpawner;
    /// <summary>
    /// Only its ResourcePath is used: it is sent as the first spawn parameter and loaded again
    /// inside SpawnInteractable.
    /// </summary>
    [Export] private PackedScene _networkedNodeResourcePath;
    [Export] private Interactable _spawnerInteractable;
    
    // Spawned interactable is passed to this remote-interactor for carrying
    private RemoteInteractor _interactor;
    
    // Number of required confirmations (one from each client), required before spawning another interactable 
    private int _isSpawningCount;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _multiplayerSpawner);
        AssertionExceptionCustom.AssertNotNull(this, _networkedNodeResourcePath);
        AssertionExceptionCustom.AssertNotNull(this, _spawnerInteractable);

        // The MultiplayerSpawner calls this function with the same Array given to Spawn, so
        // everything the new node needs must be carried in that Array.
        _multiplayerSpawner.SpawnFunction = Callable.From<Array, Node>(SpawnInteractable);
        _multiplayerSpawner.Spawned += OnSpawned;
        _spawnerInteractable.OnStart += OnSpawnerInteracted;
        _isSpawningCount = 0;
    }
    
    private void OnSpawned(Node node)
    {
        // _interactor is only set when SpawnInteractable found the interactor path on this peer.
        // The confirmation is sent even when no Interactable is found, so the server's count still
        // goes down.
        if (_interactor != null)
        {
            if (TryGetInteractable(node, out var interactable))
            {
                _interactor.CarryRequest = interactable.GetPath();
            }
            RpcId(MultiplayerPeer.TargetPeerServer, MethodName.SetDoneSpawning);
        }
    }
    
    private Node SpawnInteractable(Array spawnParams)
    {
        // The index order must match the Array built in OnSpawnerInteracted: scene path, then
        // position, then interactor path.
        var path = spawnParams[0].AsString();
        var position = spawnParams[1].As<Vector3>();
        var remoteInteractorPath = spawnParams[2].As<NodePath>();
        
        // pass interactor to class, for carrying of interactable 
        if (HasNode(remoteInteractorPath))
        {
            // If the path is missing on this peer, the value left by an earlier spawn stays in
            // place.
            _interactor = GetNode<RemoteInteractor>(remoteInteractorPath);
        }
        
        var packed = ResourceLoader.Load<PackedScene>(path);
        var instance = packed.Instantiate();
        instance.SetName($"(Spawned) {instance.Name}");
        
        // Scenes whose root is not a Node3D are returned without being positioned.
        if (instance is Node3D node3D)
        {
            node3D.Position = position;
        }
        
        return instance;
    }
    
    public override void _ExitTree()
    {
        base._ExitTree();
        
        AssertionExceptionCustom.AssertNotNull(this, _spawnerInteractable);
        _spawnerInteractable.OnStart -= OnSpawnerInteracted;
    }

    public void OnSpawnerInteracted()
    {
        AssertionExceptionCustom.AssertNotNull(this, _multiplayerSpawner);
        AssertionExceptionCustom.AssertNotNull(this, _spawnerInteractable);
        AssertionExceptionCustom.AssertNotNull(this, _networkedNodeResourcePath);
        
        // instantiations must be blocked until all confirmations have been received
        if (_isSpawningCount > 0)
        {
            return;
        }
        
        var interactor = _spawnerInteractable.Interactor;
        if (interactor != null)
        {
            var interactorPath = interactor.GetPath();
            var spawnerPosition = _spawnerInteractable.GlobalPosition;
            
            // Calling _SpawnInteractable()_ with this passed may have return null in some occasions
            var spawned = _multiplayerSpawner.Spawn(new Array { _networkedNodeResourcePath.ResourcePath, spawnerPosition, interactorPath });
            
            // required confirmations from all peers, including the server
            _isSpawningCount = Multiplayer.GetPeers().Length;
            
            // Spawn can return null. The carry request is only made here when this client owns the
            // interactor locally.
            if (spawned != null && interactor.LocalInteractorIfOwnedByThisClient != null && 
                TryGetInteractable(spawned, out var interactable))
            {
                interactor.CarryRequest = interactable.GetPath();
            }
        }
        else
        {
            Log.Write($"Spawner interactable ({_spawnerInteractable.Name}) has invalid Interactor", LogLevel.Error);
        }
        
    }

    /// <summary>
    /// Gets the _Interactable_ of the input _Node_
    /// </summary>
    private static bool TryGetInteractable(Node node,
        [NotNullWhen(true)] out Interactable? interactable)
    {
        // Checks the node itself first, then only its direct children, and takes the first
        // Interactable found.
        interactable = node as Interactable
                       ?? node.GetChildren().OfType<Interactable>().FirstOrDefault();
        if (interactable != null)
        {
            return true;
        }
        Log.Write($"No Interactable found under {node.Name}", LogLevel.Error);

        return false;
    }
    
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void SetDoneSpawning()
    {
        // CallLocal also runs this on the calling peer, but only the authority keeps the count.
        // For example, with 3 peers the count starts at 3, and three confirmations bring it to 0
        // so the next interaction can spawn.
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        if (_isSpawningCount == 0)
        {
            Log.Write("InteractableSpawner: _isSpawningCount is already 0, but some clients have not finished spawning.", LogLevel.Error);    
        }
        // The decrement still happens after the log, so the count can go below zero. The "> 0"
        // check in OnSpawnerInteracted treats that the same as zero.
        _isSpawningCount--;
    }
}
