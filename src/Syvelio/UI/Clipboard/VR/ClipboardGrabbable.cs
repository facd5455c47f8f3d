/*
 * Animates a grabbable clipboard between two exported scales when it enters or exits, and lets
 * only one such animation run at a time. Callers can queue work to run after the current tween
 * finishes. Hiding disables collision and the content viewport, and it stays in force because
 * every later visibility change hides them again. A visibility request from any peer is sent to
 * the server, which starts a forced sync window and then toggles Visible and Enabled.
 */
using System;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions;

namespace Syvelio.UI.Clipboard.VR;

public partial class ClipboardGrabbable : Interactable
{
    [Export]
    private CollisionShape3D _collisionShape;

    [Export]
    private Viewport2DIn3D _contentViewport;

    [Export]
    private ClipboardGrabInteraction _grabInteraction;

    [Export]
    private Vector3 _startScale;

    [Export]
    private Vector3 _endScale;

    [Export]
    private float _duration;

    private bool _shouldBeHidden = false;
    private Tween _activeTween;
    private bool _isAnimating = false;


    public void Exit(Action onExitFinished = null)
    {
        // A call made while another animation runs is dropped, and its callback is never invoked.
        if (_isAnimating) return;

        _isAnimating = true;

        void OnTweenFinished()
        {
            _isAnimating = false;
            onExitFinished?.Invoke();
        }

        // Exit shrinks from _endScale back to _startScale, the reverse of Enter.
        Animate(open: false, onTweenFinished: OnTweenFinished);
    }

    public void Enter(Action onEnterFinished = null)
    {
        if (_isAnimating) return;

        _isAnimating = true;

        void OnTweenFinished()
        {
            _isAnimating = false;
            onEnterFinished?.Invoke();
        }

        Animate(open: true, onTweenFinished: OnTweenFinished);
    }


    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _collisionShape);
        AssertionExceptionCustom.AssertNotNull(this, _contentViewport);
        AssertionExceptionCustom.AssertNotNull(this, _grabInteraction);

        VisibilityChanged += ClipboardNodeOnVisibilityChanged;
    }

    private void ClipboardNodeOnVisibilityChanged()
    {
        // After HideClipboard has run, showing the node again still leaves the collision disabled
        // and the viewport hidden.
        if (_shouldBeHidden)
        {
            HideClipboardInternal();
        }
    }

    public void HideClipboard()
    {
        HideClipboardInternal();
        _shouldBeHidden = true;
    }

    private void HideClipboardInternal()
    {
        _collisionShape?.SetDisabled(true);
        _contentViewport?.SetVisible(false);
    }


    private void Animate(bool open, Action onTweenFinished = null)
    {
        // Each call creates a new tween and replaces _activeTween, which RunAfterAnimationFinished
        // hooks into.
        _activeTween = CreateTween();

        // The zero-length step snaps the scale to the animation's starting point before the timed
        // step runs.
        _activeTween.TweenProperty(this, "scale", open ? _startScale : _endScale, 0);
        _activeTween.TweenProperty(this, "scale", open ? _endScale : _startScale, _duration);
        _activeTween.Play();

        _activeTween.Finished += onTweenFinished;
    }

    public void RunAfterAnimationFinished(Action action = null)
    {
        // While animating, the action waits for the active tween's Finished signal; otherwise it
        // runs at once.
        if (_isAnimating)
        {
            if (_activeTween != null)
            {
                _activeTween.Finished += () =>
                {
                    action?.Invoke();
                };
            }
        }
        else
        {
            action?.Invoke();
        }
    }

    public void SetClipboardVisible(bool isVisible)
    {
        // Peer id 1 is the server in Godot's high-level multiplayer API, so even the server sends
        // the request to itself.
        RpcId(1, MethodName.SetClipboardVisibleOnServer, isVisible);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void SetClipboardVisibleOnServer(bool isVisible)
    {
        // CallLocal also runs this on the calling peer, so this check makes every peer other than
        // the server ignore the request.
        if (!Multiplayer.IsServer()) return;

        // With the default of 0.5 seconds, the grab interaction reports high-frequency replication
        // until its timer runs out.
        _grabInteraction?.RequestForceSync();
        Visible = isVisible;
        Enabled = isVisible;
    }
}
