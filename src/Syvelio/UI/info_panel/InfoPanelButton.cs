/*
 * The button toggles an InfoPanel, slides to the origin when the panel is open and to
 * _centerPosition when it is closed, and picks its icon from four textures by open state and
 * hover. _Ready wires the press, hover and panel-state handlers, then calls the state handler once
 * so the start position matches the panel. _ExitTree unhooks the same handlers and kills any
 * running tween.
 */
using Godot;

using Syvelio.Foundation.Debug;
using Syvelio.UI.info_panel;

namespace Syvelio.UI.info_panel;

public partial class InfoPanelButton : Button
{
    [Export] private InfoPanel _infoPanel;

    [Export] private Texture2D _openTexture;
    [Export] private Texture2D _openHoverTexture;
    [Export] private Texture2D _closeTexture;
    [Export] private Texture2D _closeHoverTexture;
    /// <summary>
    /// This is the target position while the panel is closed, and it is used as given, in the
    /// parent's coordinates.
    /// </summary>
    [Export] private Vector2 _centerPosition = new(487.5f, 354);
    [Export] private float _transitionDuration = 1;

    private Tween _tween;

    private bool _hovered;

    public override void _Ready()
    {
        this.AssertNotNull(_infoPanel);
        this.AssertNotNull(_openTexture);
        this.AssertNotNull(_openHoverTexture);
        this.AssertNotNull(_closeTexture);
        this.AssertNotNull(_closeHoverTexture);

        Pressed += _infoPanel.Toggle;
        MouseEntered += OnHoverStart;
        MouseExited += OnHoverStop;

        _infoPanel.PanelStateChanged += OnPanelStateChanged;

        // This initial sync tweens from the current position over _transitionDuration instead of
        // snapping.
        OnPanelStateChanged(_infoPanel.IsOpened);
    }

    public override void _ExitTree()
    {
        Pressed -= _infoPanel.Toggle;
    	MouseEntered -= OnHoverStart;
    	MouseExited -= OnHoverStop;
        _infoPanel.PanelStateChanged -= OnPanelStateChanged;
        _tween?.Kill();
    }

    private void OnPanelStateChanged(bool isOpened)
    {
        // For example, when the panel closes the button tweens to (487.5, 354), and when it opens
        // the button tweens to (0, 0).
        var position = isOpened ? Vector2.Zero : _centerPosition;
        AnimatePosition(position);
    }

    private void UpdateButtonState()
    {
        var position = _infoPanel.IsOpened ? Vector2.Zero : _centerPosition;
        // The animation is restarted only when the button is not already approximately at the
        // target.
        if (!Position.IsEqualApprox(position))
        {
            AnimatePosition(position);
        }
    }

    private void OnHoverStart()
    {
        _hovered = true;
        UpdateTexture();
    }

    private void OnHoverStop()
    {
        _hovered = false;
        UpdateTexture();
    }

    private void UpdateTexture()
    {
        if (_hovered)
        {
            // The open state chooses between the close and open textures, and hover chooses the
            // hover variant of each.
            Icon = _infoPanel.IsOpened ? _closeHoverTexture : _openHoverTexture;
        }
        else
        {
            Icon = _infoPanel.IsOpened ? _closeTexture : _openTexture;
        }
    }

    private void AnimatePosition(Vector2 targetPosition)
    {
        // The hover flag is cleared so the icon shows the non-hover texture for the new panel
        // state until the mouse enters again.
        _hovered = false;
        UpdateTexture();

        // Killing the previous tween keeps two tweens from driving position at once, and the new
        // tween starts from wherever the button currently is.
        _tween?.Kill();
        _tween = CreateTween();
        _tween?.SetTrans(Tween.TransitionType.Cubic).SetEase(Tween.EaseType.Out);
        _tween?.TweenProperty(this, "position", targetPosition, _transitionDuration);
    }
}
