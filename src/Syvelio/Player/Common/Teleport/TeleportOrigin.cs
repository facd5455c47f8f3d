/*
 * Moves the player's rig when the teleport service raises OnValid, subscribing in _Ready and
 * unsubscribing before the node is freed.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.Player.Common.Teleport;

public partial class TeleportOrigin : Node
{
    [Export] private Node3D _playerOrigin;
    [Export] private Camera3D _camera;
    [Export] private float _offsetAboveFloor;

    private ITeleportService _teleportService;

    public override void _Ready()
    {
        base._Ready();

        _teleportService = AppServiceLocator.Get<ITeleportService>();
        _teleportService.OnValid += OnTeleportValid;
    }

    public override void _Notification(int what)
    {
        base._Notification(what);

        // The null check covers a node that is freed before _Ready ran and so never subscribed.
        if (what == NotificationPredelete && _teleportService != null)
            _teleportService.OnValid -= OnTeleportValid;
    }

    private void OnTeleportValid(Vector3 to, bool noOffset = false)
    {
        AssertionExceptionCustom.AssertNotNull(this, _playerOrigin);
        AssertionExceptionCustom.AssertNotNull(this, _camera);

        if (noOffset)
        {
            _playerOrigin.GlobalPosition = to;
            _camera.GlobalPosition = to;
            return;
        }

        // Only the horizontal part of the camera's offset is subtracted, so the camera lands over
        // the target rather than the origin. For example, origin (0,0,0), camera (0.3,1.6,-0.2)
        // and target (5,0,5) give an origin of (4.7,0,5.2) plus the floor offset.
        var cameraOffset = _camera.GlobalPosition - _playerOrigin.GlobalPosition;
        var verticalCorrection = Vector3.Up * cameraOffset.Y;
        var horizontalOffset = cameraOffset - verticalCorrection;

        var floorOffset = Vector3.Up * _offsetAboveFloor;

        _playerOrigin.GlobalPosition = to - horizontalOffset + floorOffset;
    }
}
