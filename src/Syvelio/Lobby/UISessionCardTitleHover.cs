/*
 * Shows a tooltip window that follows the mouse while the pointer is over this control, with the
 * card title copied into it once at startup.
 */
using Godot;

using Syvelio.Foundation.Debug;

namespace Syvelio.Lobby;

public partial class UISessionCardTitleHover : Control
{
    [Export]
    private Window _toolTip = null!;

    [Export]
    private Label _sessionCardLabelText = null!;

    [Export]
    private Label _toolTipLabelText = null!;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _toolTip);
        AssertionExceptionCustom.AssertNotNull(this, _sessionCardLabelText);
        AssertionExceptionCustom.AssertNotNull(this, _toolTipLabelText);

        MouseEntered += OnMouseEntered;
        MouseExited += OnMouseExited;

        // The text is copied only here, so later changes to the card title do not reach the
        // tooltip.
        _toolTipLabelText.Text = _sessionCardLabelText.Text;
    }

    public override void _Process(double delta)
    {
        if (!_toolTip.IsVisible())
        {
            return;
        }

        // The window sits 100 pixels left of and 32 below the cursor; a cursor at (400, 200)
        // places it at (300, 232).
        _toolTip.Position = (Vector2I)(GetViewport().GetMousePosition() + new Vector2(-100, 32));
    }

    private void OnMouseEntered()
    {
        _toolTip.Show();
    }

    private void OnMouseExited()
    {
        _toolTip.Hide();
    }
}
