/*
 * Drives a VR hand avatar's pose by writing blend parameters into an AnimationTree. Trigger, grip
 * and thumbstick position are written immediately. The thumb target is cross-faded with one tween
 * per touch parameter, so the chosen parameter moves to 1 while the others move to 0. Each setter
 * also copies its input into a public field, unless its flag is false, which lets a caller pose
 * the hand without overwriting the stored value.
 */
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Player.VR.Avatar;

public partial class XrAvatarHandAnimator : Node3D
{
    /// <summary>
    /// With None, every touch blend fades to 0, so the thumb rests on no control.
    /// </summary>
    public enum ThumbTarget
    {
        None,
        Thumbstick,
        LowerButton,
        UpperButton
    }

    [Export] private StringName _triggerBlendParamName =
        new("parameters/trigger/blend_amount");

    [Export] private StringName _gripBlendParamName =
        new("parameters/grip/blend_amount");

    [Export] private StringName _thumbstickBlendParamName =
        new("parameters/thumbstick/blend_amount");

    [Export] private StringName _thumbstickPositionParamName =
        new("parameters/thumbstick_pos/blend_position");

    [Export] private StringName _lowerButtonBlendParamName =
        new("parameters/button_a/blend_amount");

    [Export] private StringName _upperButtonBlendParamName =
        new("parameters/button_b/blend_amount");

    public float TriggerAnimationValue;    // Remote animation value
    public float GripAnimationValue;       // Remote animation value
    public ThumbTarget ThumbTargetValue;   // Remote animation value
    public Vector2 ThumbStickPositionValue; // Remote animation value

    [Export(PropertyHint.NodeType, "AnimationTree")] private AnimationTree? _animationTree;

    /// <summary>
    /// Each touch parameter keeps its own tween so that a later SetThumbTarget call can kill the
    /// running fade before starting a new one; otherwise two tweens would write the same parameter
    /// at once.
    /// </summary>
    private Tween? _thumbstickTween = null;
    private Tween? _lowerButtonTween = null;
    private Tween? _upperButtonTween = null;

    public void SetTrigger(float amount, bool setRemoteTriggerValue = true)
    {
        AssertionExceptionCustom.AssertNotNull(this, _animationTree);

        _animationTree.Set(_triggerBlendParamName, amount);

        // When false, the hand still moves, but TriggerAnimationValue keeps its previous value.
        if (!setRemoteTriggerValue)
            return;

        TriggerAnimationValue = amount;
    }

    public void SetGrip(float amount, bool setRemoteGripValue = true)
    {
        AssertionExceptionCustom.AssertNotNull(this, _animationTree);

        _animationTree.Set(_gripBlendParamName, amount);

        if (!setRemoteGripValue)
            return;

        GripAnimationValue = amount;
    }

    public void SetThumbTarget(
        ThumbTarget target,
        float transitionSeconds = 0.05f,
        bool setRemoteThumbTargetValue = true)
    {
        // All three fades run on every call, so picking one target also releases the others. For
        // example, switching from Thumbstick to UpperButton with the default 0.05 seconds ramps
        // the thumbstick blend from 1 to 0 while the upper-button blend ramps from 0 to 1.
        AnimateThumbstickTouch(target, transitionSeconds);
        AnimateLowerButtonTouch(target, transitionSeconds);
        AnimateUpperButtonTouch(target, transitionSeconds);

        if (!setRemoteThumbTargetValue)
            return;

        ThumbTargetValue = target;
    }

    private void AnimateUpperButtonTouch(ThumbTarget target, float transitionSeconds)
    {
        AssertionExceptionCustom.AssertNotNull(this, _animationTree);

        _upperButtonTween?.Kill();
        _upperButtonTween = CreateTween();
        // The fade starts from the parameter's current value rather than from 0 or 1, so an
        // interrupted fade carries on from where it stopped instead of jumping.
        var initialTargetValue = _animationTree.Get(_upperButtonBlendParamName);
        var finalTargetValue = target == ThumbTarget.UpperButton ? 1.0f : 0.0f;

        _upperButtonTween.TweenMethod(
            Callable.From((float buttonTarget) =>
            {
                // The tween calls this once per step with the interpolated value, and the value is
                // written straight into the tree.
                _animationTree.Set(_upperButtonBlendParamName, buttonTarget);
            }),
            initialTargetValue,
            finalTargetValue,
            transitionSeconds);
    }

    private void AnimateLowerButtonTouch(ThumbTarget target, float transitionSeconds)
    {
        AssertionExceptionCustom.AssertNotNull(this, _animationTree);

        _lowerButtonTween?.Kill();
        _lowerButtonTween = CreateTween();
        var initialTargetValue = _animationTree.Get(_lowerButtonBlendParamName);
        var finalTargetValue = target == ThumbTarget.LowerButton ? 1.0f : 0.0f;

        _lowerButtonTween.TweenMethod(
            Callable.From((float buttonTarget) =>
            {
                _animationTree.Set(_lowerButtonBlendParamName, buttonTarget);
            }),
            initialTargetValue,
            finalTargetValue,
            transitionSeconds);
    }

    private void AnimateThumbstickTouch(ThumbTarget target, float transitionSeconds)
    {
        AssertionExceptionCustom.AssertNotNull(this, _animationTree);

        _thumbstickTween?.Kill();
        _thumbstickTween = CreateTween();
        var initialTargetValue = _animationTree.Get(_thumbstickBlendParamName);
        var finalTargetValue = target == ThumbTarget.Thumbstick ? 1.0f : 0.0f;
        _thumbstickTween.TweenMethod(
            Callable.From((float thumbstickTarget) =>
            {
                _animationTree.Set(_thumbstickBlendParamName, thumbstickTarget);
            }),
            initialTargetValue,
            finalTargetValue,
            transitionSeconds);
    }

    public void SetThumbstickPosition(Vector2 position, bool setRemoteThumbstickValue = true)
    {
        AssertionExceptionCustom.AssertNotNull(this, _animationTree);

        // There is no tween here, so the pose tracks the stick position as soon as it is set.
        _animationTree.Set(_thumbstickPositionParamName, position);

        if (!setRemoteThumbstickValue)
            return;

        ThumbStickPositionValue = position;
    }
}
