/*
 * Sets tab text on a label and turns pointer events from a 2D-in-3D viewport into a parameterless
 * Pressed signal, which ClipboardTab3D listens to.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Pointer;

namespace Syvelio.UI.Clipboard.VR;

[GlobalClass]
public partial class ClipboardTabContent3D : Node3D
{
    #region Signals
    [Signal]
    public delegate void PressedEventHandler();
    #endregion

    [Export]
    public Viewport2DIn3D Viewport;

    [Export]
    public Label Label;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, Viewport);
        AssertionExceptionCustom.AssertNotNull(this, Label);

        Viewport.PointerEvent += HandlePointerEvent;
    }

    public void SetText(string text)
    {
        Label.Text = text;
    }

    private void HandlePointerEvent(Variant @event)
    {
        // The variant is read as an XrPointerEvent, and only Pressed events emit the signal, while
        // every other event type is dropped.
        if (@event.As<XrPointerEvent>().EventType == XrPointerEvent.Type.Pressed)
        {
            EmitSignal(SignalName.Pressed);
        }
    }
}
