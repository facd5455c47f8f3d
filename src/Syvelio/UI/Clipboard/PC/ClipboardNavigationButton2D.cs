/*
 * Relays the inner button's press as the Pressed signal, carrying this button's navigation type as
 * an int, and shows or hides only the inner button.
 */
using Godot;
using Syvelio.UI.Clipboard.Common;

namespace Syvelio.UI.Clipboard.PC;

/// <summary>
/// クリップボードを開閉するボタンのクラス
/// </summary>
[GlobalClass]
public partial class ClipboardNavigationButton2D : ClipboardNavigationButton
{
    [Export]
    private Button _button;

    public override void _Ready()
    {
        _button.Pressed += HandlePressedEvent;
    }
    private void HandlePressedEvent()
    {
        EmitSignal(SignalName.Pressed, (int)ClipboardNavigationButtonType);
    }
    public override void SetVisible(bool isVisible)
    {
        _button.SetVisible(isVisible);
    }
}
