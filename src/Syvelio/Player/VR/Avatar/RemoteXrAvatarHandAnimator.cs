using Godot;
using Syvelio.Synchronisation;

namespace Syvelio.Player.VR.Avatar;

/// <summary>
/// The hand of a remote VR avatar. The authority (the player it mirrors) sets the local hand's values each
/// frame; they replicate to every peer, where each change poses the hand without touching the values sent.
/// </summary>
public partial class RemoteXrAvatarHandAnimator : XrAvatarHandAnimator
{
    private float _grip;
    private float _trigger;
    private ThumbTarget _thumbTarget;
    private Vector2 _thumbStickPosition;

    [Synchronize]
    public float RemoteGrip
    {
        get => _grip;
        set
        {
            _grip = value;
            SetGrip(value, false);
        }
    }

    [Synchronize]
    public float RemoteTrigger
    {
        get => _trigger;
        set
        {
            _trigger = value;
            SetTrigger(value, false);
        }
    }

    [Synchronize]
    public ThumbTarget RemoteThumbTarget
    {
        get => _thumbTarget;
        set
        {
            // Each SetThumbTarget restarts three tweens, so only a change is applied.
            if (value == _thumbTarget) return;
            _thumbTarget = value;
            SetThumbTarget(value, setRemoteThumbTargetValue: false);
        }
    }

    [Synchronize]
    public Vector2 RemoteThumbStickPosition
    {
        get => _thumbStickPosition;
        set
        {
            _thumbStickPosition = value;
            SetThumbstickPosition(value, false);
        }
    }

    public override void _Ready()
    {
        this.CreateSynchronizer();
    }

    public void SetRemoteGripAnimationValue(float value) => RemoteGrip = value;

    public void SetRemoteTriggerAnimationValue(float value) => RemoteTrigger = value;

    public void SetRemoteThumbTargetAnimationValue(ThumbTarget value) => RemoteThumbTarget = value;

    public void SetRemoteThumbStickPositionValue(Vector2 value) => RemoteThumbStickPosition = value;
}
