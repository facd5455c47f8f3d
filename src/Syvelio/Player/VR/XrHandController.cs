using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common.Teleport;
using Syvelio.Player.VR.Avatar;
using Syvelio.UI.Menu;

namespace Syvelio.Player.VR;

/// <summary>
/// The local player's VR hand controller. Its menu action opens the controller menu on this hand, and every
/// frame its trigger, grip, thumbstick and touch inputs drive the avatar hand and the cursor. The thumbstick
/// also moves the player: pushed forward it shows the teleport arc, which teleports on release, and a push
/// to a side turns the player by one nudge.
/// </summary>
[GlobalClass]
public partial class XrHandController : XRController3D
{
    private static readonly StringName LeftHandTracker = "left_hand";
    private static readonly StringName TriggerName = "trigger";
    private static readonly StringName GripName = "grip";
    private static readonly StringName PrimaryName = "primary";
    private static readonly StringName TriggerClickName = "trigger_click";
    private static readonly StringName PrimaryTouchName = "primary_touch";
    private static readonly StringName AXTouchName = "ax_touch";
    private static readonly StringName BYTouchName = "by_touch";
    private const float StickPushed = 0.6f;
    private const float StickReleased = 0.3f;

    [Export] private ControllerUI3D? _controllerMenu;
    [Export] private XrAvatarHandAnimator? _handAnimator;
    [Export] private VrCursorAnimator? _cursorAnimator;
    [Export] private TeleportController? _teleportController;
    [Export] private float _rotationNudgeDegrees = 30f;

    /// <summary>
    /// The OpenXR action that opens and closes the controller menu; B/Y exists on both hands.
    /// </summary>
    [Export] private string _menuAction = "by_button";

    private XrAvatarHandAnimator.ThumbTarget _thumbTarget = XrAvatarHandAnimator.ThumbTarget.None;
    private IAppEventService _appEventService = null!;
    private bool _isRotationNudgeArmed = true;

    public bool IsLeftController => Tracker == LeftHandTracker;

    public override void _Ready()
    {
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        ButtonPressed += OnButtonPressed;
    }

    public override void _Process(double delta)
    {
        var trigger = GetFloat(TriggerName);
        var stick = GetVector2(PrimaryName);
        if (_handAnimator != null)
        {
            _handAnimator.SetTrigger(trigger);
            _handAnimator.SetGrip(GetFloat(GripName));
            _handAnimator.SetThumbstickPosition(stick);
            var thumbTarget = IsButtonPressed(PrimaryTouchName) ? XrAvatarHandAnimator.ThumbTarget.Thumbstick
                : IsButtonPressed(AXTouchName) ? XrAvatarHandAnimator.ThumbTarget.LowerButton
                : IsButtonPressed(BYTouchName) ? XrAvatarHandAnimator.ThumbTarget.UpperButton
                : XrAvatarHandAnimator.ThumbTarget.None;
            // Each call restarts the touch tweens, so the target is set only when it changes.
            if (thumbTarget != _thumbTarget)
            {
                _thumbTarget = thumbTarget;
                _handAnimator.SetThumbTarget(thumbTarget);
            }
        }

        _cursorAnimator?.SetActivation(trigger, IsButtonPressed(TriggerClickName));
        UpdateLocomotion(stick);
    }

    private void UpdateLocomotion(Vector2 stick)
    {
        _teleportController?.SetActive(stick.Y > StickPushed);

        // One nudge per push: the stick must come back to the centre before the next one.
        if (Mathf.Abs(stick.X) < StickReleased)
        {
            _isRotationNudgeArmed = true;
        }
        else if (_isRotationNudgeArmed && Mathf.Abs(stick.X) > StickPushed)
        {
            _isRotationNudgeArmed = false;
            // Positive degrees turn counter-clockwise seen from above, i.e. to the left.
            _appEventService.RotationNudgeIntent(-Mathf.Sign(stick.X) * _rotationNudgeDegrees);
        }
    }

    private void OnButtonPressed(string name)
    {
        if (name == _menuAction)
        {
            _controllerMenu?.PressButton(this, IsLeftController);
        }
    }
}
