/*
 * Adds the player collision layer to this area on ready, so hits on it can be traced back to the
 * exported remote player.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Physics;

namespace Syvelio.Player.Common;

public partial class PlayerCollider : Area3D
{
    [Export] private RemotePlayer _player;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _player);
        CollisionLayer |= Layers.Player;
    }

    public RemotePlayer GetRemotePlayer()
    {
        return _player;
    }
}
