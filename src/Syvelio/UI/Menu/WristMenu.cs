/*
 * Shows the wrist menu only while the local player is in a session and the wrist is turned toward
 * the player's view. Each frame it compares controller and camera axes by dot product against a
 * threshold. Session join and leave events from the local player info service turn that per-frame
 * check on and off.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Menu;

public partial class WristMenu : Node3D
{
    [Export] private XRCamera3D _playerCamera;
    [Export] private XRController3D _controller;
    [Export] private Viewport2DIn3D _menu;
    /// <summary>
    /// Dot products of unit vectors are compared against this value, so it acts as a cosine, and a
    /// higher value demands tighter alignment.
    /// </summary>
    [Export] private float _angleThreshold = 0.75f; // ~41 degrees

    private bool _isRightHand;
    private bool _isInSession;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _menu);
        AssertionExceptionCustom.AssertNotNull(this, _controller);
        AssertionExceptionCustom.AssertNotNull(this, _playerCamera);

        _menu.Visible = false;
        // The tracked hand decides whether _Process flips the X axes.
        _isRightHand = _controller.Tracker == "right_hand";
        var localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        localPlayerInfoService.OnLocalPlayerJoinSession += OnPlayerJoinSession;
        localPlayerInfoService.OnLocalPlayerLeaveSession += OnPlayerLeaveSession;
    }

    public bool IsRightHand() => _isRightHand;

    public override void _Process(double delta)
    {
        if (!_isInSession) return;
        
        AssertionExceptionCustom.AssertNotNull(this, _menu);
        AssertionExceptionCustom.AssertNotNull(this, _controller);
        AssertionExceptionCustom.AssertNotNull(this, _playerCamera);

        var controllerX = _controller.GlobalTransform.Basis.X.Normalized();
        var cameraX = _playerCamera.GlobalTransform.Basis.X.Normalized();

        if (_isRightHand)
        {
            // Mirrors both X axes for the right hand, so the same comparisons work on either
            // wrist.
            controllerX *= -1;
            cameraX *= -1;
        }
            
        var cameraZ = _playerCamera.GlobalTransform.Basis.Z.Normalized();
        var isCameraAligned = cameraZ.Dot(controllerX) > _angleThreshold;

        var controllerZ = -_controller.GlobalTransform.Basis.Z.Normalized();
        var isControllerAligned = controllerZ.Dot(cameraX) > _angleThreshold;

        // Both checks must pass, or the menu is hidden.
        _menu.Visible = isCameraAligned && isControllerAligned;
    }

    private void OnPlayerJoinSession(SessionMode sessionInfo)
    {
        _isInSession = true;
    }

    private void OnPlayerLeaveSession()
    {
        AssertionExceptionCustom.AssertNotNull(this, _menu);
        
        // Hides the menu right away, because once _isInSession is false, _Process returns early
        // and stops updating visibility.
        _menu.Visible = false;
        _isInSession = false;
    }
}
