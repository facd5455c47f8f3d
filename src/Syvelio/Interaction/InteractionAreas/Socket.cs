/*
 * Manages a socket area that holds at most one interactable on the server and snaps it to the
 * socket's global transform each time the constraint is applied. It also shows ghost meshes to
 * guide placement. On the server, proximity enter and exit events keep each interactable's
 * NearbySockets list current. Every frame CheckVisuals decides visibility from Enabled, occupancy,
 * a show counter and whether the local player's remote interactors are requesting something that
 * shares a group with the socket. The same pass swaps the ghost material when unconstrained
 * interactables overlap. The local player's interactors are gathered in _Ready and again whenever
 * a remote player is added.
 */
namespace Syvelio.Interaction.InteractionAreas;

using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Graphics;
using Syvelio.Interaction.Common;
using Syvelio.Player.Common;
using Syvelio.Scenario;
using Syvelio.Synchronisation;
using Syvelio.Utilities;
using Syvelio.Physics;

/// <summary>
/// Area that interactables can be socketed into. A socketed interactable is constrained
/// to the global transform of the socket.
/// </summary>
[GlobalClass]
public partial class Socket : ProximityArea3D, IConstraint
{
    #region signals

    /// <summary>
    /// Emitted when an interactable is socketed.
    /// </summary>
    [Signal]
    public delegate void OnSocketEventHandler();

    /// <summary>
    /// Emitted when an interactable is socketed, passing that interactable.
    /// </summary>
    [Signal]
    public delegate void OnSocketInteractableEventHandler(Interactable interactable);

    /// <summary>
    /// Emitted when desocket from the socket.
    /// </summary>
    [Signal]
    public delegate void OnDesocketEventHandler();

    /// <summary>
    /// Emitted when the socket starts or stops overlapping interactables that are not constrained.
    /// </summary>
    [Signal]
    public delegate void OnSocketOverlappedEventHandler(bool show);

    #endregion

    [Export] public bool Enabled { get; set; } = true;
    [ExportGroup("Materials")]
    [Export] public MeshInstance3D[] GhostMeshes = [];
    [Export] private Node _meshOwnerOverride;

    public bool HasSocketedInteractable { get; private set; }
    public Interactable ServerSocketedInteractable { get; private set; }

    private RemotePlayer _remotePlayer;
    private IRemotePlayerService _remotePlayerInfoService;
    private ILocalPlayerInfoService _localPlayerInfoService;
    private List<RemoteInteractor> _remoteInteractorsOwnedByPlayer = [];
    private int _shownBySocketablesCount = 0;
    private bool currentOverlapIsTrue = false;

    public override void _EnterTree()
    {
        base._EnterTree();
        // Lower process priorities run earlier in Godot, so this socket and its Node3D ancestors
        // process ahead of default-priority siblings. Each socket subtracts one, so a parent
        // holding two sockets ends at -2.
        DecrementProcessPriorityInAncestors(this);
        // The OR keeps any layers already set on the area and adds the socket layer.
        CollisionLayer |= Layers.SocketableArea; //Activate layer 17 in this scene - signifying 'Socket'
        // Only the server tracks nearby sockets, so clients never subscribe to these proximity
        // events.
        if (Multiplayer.IsServer())
        {
            OnEnterProximityArea += OnServerEnterSocketArea;
            OnExitProximityArea += OnServerExitSocketArea;
        }
    }

    public override void _Ready()
    {
        FindGhostMeshes();
        _remotePlayerInfoService = AppServiceLocator.Get<IRemotePlayerService>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        // Subscribing before the search lets a local player who joins later still be resolved
        // through GetRemotePlayerOnPlayerJoinSession.
        _remotePlayerInfoService.OnRemotePlayerAdded += GetRemotePlayerOnPlayerJoinSession;
        if (_localPlayerInfoService.TryGetId(out var localPlayerId))
        {
            var remotePlayers = _remotePlayerInfoService.Players;
            foreach (var remotePlayer in remotePlayers)
            {
                if (remotePlayer.UserId == localPlayerId)
                {
                    _remotePlayer = remotePlayer;
                    // _remotePlayer is already set, so GetRemotePlayer skips its own assignment
                    // and only collects that player's interactors.
                    GetRemotePlayer(remotePlayer);
                    return;
                }
            }
        }
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        CheckVisuals();
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // Releasing the occupant here stops it from staying constrained to the path of a socket
        // that is leaving the tree.
        ServerDesocketInteractable();
        _remotePlayerInfoService.OnRemotePlayerAdded -= GetRemotePlayerOnPlayerJoinSession;
    }

    /// <summary>
    /// On server sides interactables register sockets they are near in order for players
    /// to use their radius to socket to server sockets.
    /// </summary>
    private void OnServerEnterSocketArea(Interactable interactable)
    {
        interactable.NearbySockets.Add(this);
    }

    private void OnServerExitSocketArea(Interactable interactable)
    {
        if (interactable.NearbySockets.Contains(this))
        {
            interactable.NearbySockets.Remove(this);
        }
    }

    /// <summary>
    /// Visualisation is owned by the socket which must decide to visualise or hide it.
    /// Socket cannot know who might want to visualise it.
    /// </summary>
    private void VisualiseSocket(bool show)
    {
        // This is a counter rather than a flag, so several socketables can request display at
        // once. For example, two shows followed by one hide leave 1, and the socket stays shown.
        _shownBySocketablesCount += (show ? 1 : -1);
    }

    private void HideSocket()
    {
        foreach (var mesh in GhostMeshes)
        {
            mesh.Visible = false;
        }
    }

    private static void DecrementProcessPriorityInAncestors(Node3D node)
    {
        while (true)
        {
            node.ProcessPriority--;
            // The walk stops at the first parent that is not a Node3D or that is a ScenarioScene,
            // and that parent is left unchanged.
            if (node.GetParent() is not Node3D parent || parent is ScenarioScene)
            {
                break;
            }
            node = parent;
        }
    }

    private void FindGhostMeshes()
    {
        // Found meshes are appended to the exported array, so inspector-assigned meshes are kept.
        // Only direct children are searched, either of this socket or of the override node.
        if (!IsInstanceValid(_meshOwnerOverride))
        {
            foreach (var child in GetChildren())
            {
                if (child is MeshInstance3D childMesh)
                {
                    GhostMeshes = [.. GhostMeshes, childMesh];
                }
            }
        }
        else
        {
            foreach (var child in _meshOwnerOverride.GetChildren())
            {
                if (child is MeshInstance3D childMesh)
                {
                    GhostMeshes = [.. GhostMeshes, childMesh];
                }
            }
        }
    }

    private void CheckVisuals()
    {
        // In this branch the assigned expression is the negation of the condition and always
        // evaluates false. The socket is hidden and the overlap material update is skipped.
        if (!Enabled || HasSocketedInteractable || _shownBySocketablesCount <= 0)
        {
            Visible = Enabled && !HasSocketedInteractable && _shownBySocketablesCount > 0;
            return;
        }

        // Reaching this point requires the socket to be enabled, empty and requested at least
        // once. It becomes visible only if one of the local player's interactors is requesting a
        // node that shares a group with this socket.
        var visible = false;
        foreach (var interactor in _remoteInteractorsOwnedByPlayer)
        {
            if (!IsInstanceValid(interactor))
            {
                continue;
            }

            // The request path is resolved from this socket, and a path that fails to resolve
            // yields null and is skipped.
            var carryRequest = GetNodeOrNull(interactor.CarryRequest);
            if (IsInstanceValid(carryRequest) && carryRequest.GetGroups().Any(group => GetGroups().Contains(group)))
            {
                visible = true;
                break;
            }

            var manipulateRequest = GetNodeOrNull(interactor.ManipulateRequest);
            if (IsInstanceValid(manipulateRequest) && manipulateRequest.GetGroups().Any(group => GetGroups().Contains(group)))
            {
                visible = true;
                break;
            }
        }
        Visible = visible;

        // An interactable counts as free when its Constraint is null, meaning no socket or other
        // constraint currently holds it.
        var overlapsWithFreeInteractables = ObjectsInArea.Any(interactable => interactable.Constraint == null);
        // The material and signal are applied only when the overlap state changes, not every
        // frame. Clearing the state sets MaterialOverride back to null.
        if (currentOverlapIsTrue != overlapsWithFreeInteractables)
        {
            currentOverlapIsTrue = overlapsWithFreeInteractables;
            var material = overlapsWithFreeInteractables ? CommonMaterials.Overlap : null;
            foreach (var ghostMesh in GhostMeshes)
            {
                ghostMesh.MaterialOverride = material;
            }
            EmitSignalOnSocketOverlapped(overlapsWithFreeInteractables);
        }
    }

    public virtual void ServerSocketInteractable(Interactable interactable)
    {
        // Emptying this socket first keeps at most one occupant.
        ServerDesocketInteractable();
        if (IsInstanceValid(interactable))
        {
            // An interactable held by a different socket is released from it before this socket
            // takes it.
            if (interactable.Constraint is Socket anotherSocket && anotherSocket != this)
            {
                anotherSocket.ServerDesocketInteractable();
            }
            ServerSocketedInteractable = interactable;
            HasSocketedInteractable = true;
            EmitSignalOnSocket();
            EmitSignalOnSocketInteractable(interactable);
            interactable.Constrain(GetPath());
            // When the interactable raises OnStart, it is desocketed from here.
            interactable.OnStart += ServerDesocketInteractable;
        }
    }

    public virtual void ServerDesocketInteractable()
    {
        // HasSocketedInteractable is reset even if the occupant has already been freed, so the
        // flag cannot stay true with no valid object behind it.
        if (IsInstanceValid(ServerSocketedInteractable))
        {
            // Unsubscribing prevents a later OnStart from desocketing again.
            ServerSocketedInteractable.OnStart -= ServerDesocketInteractable;
            ServerSocketedInteractable.Unconstrain(GetPath());
            ServerSocketedInteractable = null;
            EmitSignalOnDesocket();
        }
        HasSocketedInteractable = false;
    }

    /// <summary>
    /// The interactable's global transform is copied from the socket on every call, and delta is
    /// unused.
    /// </summary>
    public virtual void ConstrainInteractable(Interactable self, double delta)
    {
        //Since sockets should not move or rotate when placed by level designer, this is fine
        //While it might result in the interactable ending up socketed into the socket wrongly this is ok because
        //this wrongness will only happen one frame
        self.GlobalTransform = GlobalTransform;
    }

    private void GetRemotePlayer(RemotePlayer remotePlayer)
    {
        // A joining player is adopted only while none is held and only if their UserId matches the
        // local id.
        if (!IsInstanceValid(_remotePlayer) && _localPlayerInfoService.TryGetId(out var localPlayerId) && localPlayerId == remotePlayer.UserId)
        {
            _remotePlayer = remotePlayer;
        }
        // The whole scene tree is searched recursively on each call, and the Contains check keeps
        // the list free of duplicates.
        var remoteInteractors = HierarchyUtils.GetChildrenOfType<RemoteInteractor>(GetTree().Root, true);
        foreach (var remoteInteractor in remoteInteractors)
        {
            if (remoteInteractor.Player == _remotePlayer && !_remoteInteractorsOwnedByPlayer.Contains(remoteInteractor))
            {
                _remoteInteractorsOwnedByPlayer.Add(remoteInteractor);
            }
        }
    }

    private void GetRemotePlayerOnPlayerJoinSession(RemotePlayer remotePlayer)
    {
        GetRemotePlayer(remotePlayer);
    }
    
    /// <summary>
    /// These four properties, including the show counter and occupancy flag that drive
    /// CheckVisuals, are exposed for synchronisation.
    /// </summary>
    public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield return new(PropertyName.Active, false, this);
        yield return new(PropertyName._shownBySocketablesCount, false, this);
        yield return new(PropertyName.HasSocketedInteractable, false, this);
        yield return new(PropertyName.Enabled, false, this);
    }
}
