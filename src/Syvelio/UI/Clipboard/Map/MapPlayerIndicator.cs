using System;
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Clipboard.Map;

public partial class MapPlayerIndicator : Node2D
{
    private const float FadeSpeed = 5.0f;
    private const float PopupOffset = 10.0f;
    
    [Export]
    private Label _nameLabel;

    [Export]
    private Label _initialsLabel;
    
    private Control _popup;
    private Area2D _area;
    private CollisionShape2D _collision;

    private bool _hovered;
    private float _radius;

    public override void _Ready()
    {
        _area = GetNode<Area2D>("Area2D");
        _popup = GetNode<Control>("PanelNamePopup");
        _collision = _area.GetNode<CollisionShape2D>("CollisionShape2D");

        if (_collision.Shape is CircleShape2D circle)
        {
            _radius = circle.Radius;
        }
        else
        {
            throw new AssertionException("Expected map player indicator to have a circle shape");
        }

        // Clicking on a popup will also click on the area behind it. Prevent that
        _popup.MouseFilter = Control.MouseFilterEnum.Ignore;

        // Hide by default
        _popup.Visible = false;
        _popup.Modulate = _popup.Modulate with { A = 0.0f };
    }

    public override void _Process(double delta)
    {
        // Check mouse position against the indicator
        var mousePos = GetViewport().GetMousePosition();
        var screenCenterX = GetViewport().GetVisibleRect().Size.X / 2.0f;
        // The circle's centre is the collision shape's local offset added to the area's global
        // position.
        var globalPosition = _area.GlobalPosition + _collision.Position;
        var distance = mousePos.DistanceTo(globalPosition);
        // Hover is a plain distance test against the circle radius, not physics mouse events.
        var underMouse = distance <= _radius;

        // Update visibility and position
        // The popup should appear on the left hand side if we are on the right side of the screen.
        // Vice versa for both.
        if (underMouse != _hovered)
        {
            _hovered = underMouse;

            if (underMouse)
            {
                _popup.Visible = true;
            }
        }

        // Keep placing the popup while it fades out, so it does not jump while still partly
        // visible.
        if (_hovered || _popup.Modulate.A > 0.0f)
        {
            var offset = _radius + PopupOffset;

            // Right of the midpoint, the popup goes left by the gap plus its own width, so its
            // right edge sits one gap from the circle.
            if (globalPosition.X > screenCenterX)
            {
                // Move popup to the left
                offset = -offset - _popup.Size.X;
            }

            _popup.GlobalPosition = new Vector2(
                globalPosition.X + offset,
                globalPosition.Y - _popup.Size.Y / 2.0f);
        }

        // At 5 alpha per second a full fade takes 0.2 s, whatever the frame rate.
        var newAlpha = Mathf.MoveToward(_popup.Modulate.A, _hovered ? 1.0f : 0.0f, FadeSpeed * (float)delta);
        _popup.Modulate = _popup.Modulate with { A = newAlpha };

        // Hiding only at zero alpha lets the fade-out finish before the popup stops drawing.
        if (_popup.Modulate.A == 0.0f)
        {
            _popup.Visible = false;
        }
    }

    public void SetPlayerName(string name)
    {
        _nameLabel.Text = name;

        // Split() with no arguments splits on whitespace; dropping empty entries lets repeated
        // spaces add no initials.
        var names = name.Split().Where(word => !string.IsNullOrEmpty(word));
        // At most two initials, e.g. "ada love lace" gives "AL"; an empty name gives an empty
        // label.
        var initials = names.Select(word => word.First()).Select(char.ToUpper).Take(2).ToArray();

        _initialsLabel.Text = new string(initials);
    }
}
