/*
 * Exposes the local player's head transform to the local player service. The node registers itself
 * as the sync data source once ready, after checking the head is set, and unregisters when it
 * leaves the tree.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.Player.Common;

public abstract partial class LocalPlayerSyncedProperties : Node
{
    private ILocalPlayerService _localPlayerService;

    [Export] private Node3D _head;

    public Transform3D HeadGlobalTransform => _head.GlobalTransform;

    public override void _EnterTree()
    {
        // This runs in _EnterTree, which precedes _Ready, so the service is already set when
        // registration runs.
        _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
    }

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _head);
        _localPlayerService.RegisterLocalPlayerSyncDataSource(this);
    }

    public override void _ExitTree()
    {
        _localPlayerService.UnRegisterLocalPlayerSyncDataSource(this);
    }
}
