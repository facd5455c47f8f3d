/*
 * Limits teleport range while the locally controlled player is inside this area. Entering creates
 * a TeleportLimiter bound to that player with the exported distance and registers it with the
 * teleport service. Leaving the area, or the node exiting the tree, unregisters it.
 */
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Common;

namespace Syvelio.Player.Common.Teleport;

public partial class TeleportLimiterPlayerProximityArea : PlayerProximityArea
{
    [Export] private float _limitDistance = 2.0f;

    private ITeleportService _teleportService;

    private TeleportLimiter _teleportLimiter;

    public override void _Ready()
    {
        base._Ready();

        _teleportService = AppServiceLocator.Get<ITeleportService>();
        OnEnterProximityArea += OnPlayerProximityTeleportLimiterAreaEntered;
        OnExitProximityArea += OnPlayerProximityTeleportLimiterAreaExited;
    }

    private void OnPlayerProximityTeleportLimiterAreaEntered(RemotePlayer remotePlayer)
    {
        // Only the peer that has authority over this player is constrained, so other clients'
        // copies entering the area change nothing locally.
        if (!remotePlayer.IsMultiplayerAuthority())
        {
            return;
        }

        AddTeleportConstraint(remotePlayer);
    }

    private void OnPlayerProximityTeleportLimiterAreaExited(RemotePlayer remotePlayer)
    {
        if (!remotePlayer.IsMultiplayerAuthority())
        {
            return;
        }

        _teleportService.RemoveTeleportConstraint(_teleportLimiter);
    }

    private void AddTeleportConstraint(RemotePlayer remotePlayer)
    {
        // Each entry replaces the stored limiter, so an exit removes whichever limiter was created
        // last.
        _teleportLimiter = new TeleportLimiter
        {
            LimitDistance = _limitDistance,
            PlayerPosition = remotePlayer
        };

        _teleportService.AddTeleportConstraint(_teleportLimiter);
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        _teleportService.RemoveTeleportConstraint(_teleportLimiter);
    }
}
