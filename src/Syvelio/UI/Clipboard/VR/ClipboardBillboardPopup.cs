/*
 * Scales a 3D clipboard node in and out with a Godot tween and, when enabled, turns it each frame
 * to face the viewport's active camera. Enter and Exit share the _isAnimating flag, so a call made
 * while any animation runs is dropped. The tween's Finished handler clears the flag before running
 * the caller's callback. RunAfterAnimationFinished defers an action until the current tween ends,
 * or runs it at once when nothing is animating.
 */
using Godot;
using System;
using System.Threading.Tasks;

namespace Syvelio.UI.Clipboard.VR
{
    public partial class ClipboardBillboardPopup : Node
    {
        [Export]
        private Node3D _clipboardNode;

        [Export]
        private Vector3 _startScale;

        [Export]
        private Vector3 _endScale;

        [Export]
        private float _duration;

        [Export]
        private bool _lookAtCamera;

        private Tween _activeTween;
        private bool _isAnimating;
        private Camera3D _camera3D;

        public void Exit(Action onExitFinished = null)
        {
            // A second Enter or Exit during an animation is ignored, and its callback never runs.
            if (_isAnimating)
            {
                return;
            }

            _isAnimating = true;

            Animate(false, () =>
            {
                _isAnimating = false;
                onExitFinished?.Invoke();
            });
        }

        public void Enter(Action onEnterFinished = null)
        {
            if (_isAnimating)
            {
                return;
            }

            _isAnimating = true;

            Animate(true, () =>
            {
                _isAnimating = false;
                onEnterFinished?.Invoke();
            });
        }

        public void RunAfterAnimationFinished(Action action = null)
        {
            if (_isAnimating)
            {
                if (_activeTween != null)
                {
                    // must delay to prevent accidental hover.
                    _activeTween.Finished += async () => {
                        await Task.Delay(100);
                        action?.Invoke();
                    };
                }
            }
            else
            {
                action?.Invoke();
            }
        }

        public override void _Ready()
        {
            // The camera is looked up once here; _Process keeps using this reference.
            _camera3D = GetViewport().GetCamera3D();
        }

        public override void _Process(double delta)
        {
            if (_lookAtCamera && _clipboardNode.Visible)
            {
                // Passing true as the third argument makes the node's +Z side, not -Z, point at
                // the camera.
                _clipboardNode.LookAt(_camera3D.GlobalPosition, Vector3.Up, true);
            }
        }

        private void Animate(bool open, Action onTweenFinished = null)
        {
            // A new tween is made on every call and replaces the stored reference that
            // RunAfterAnimationFinished attaches to.
            _activeTween = CreateTween();

            // reset - jump to the starting scale.
            _activeTween.TweenProperty(_clipboardNode, "scale", open ? _startScale : _endScale, 0.0f);

            // perform the scaling animation.
            _activeTween.TweenProperty(_clipboardNode, "scale", open ? _endScale : _startScale, _duration);

            // start the animation.
            _activeTween.Play();

            _activeTween.Finished += onTweenFinished;
        }
    }
}
