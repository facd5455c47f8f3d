/*
 * Turns press events from a 3D viewport into the base class's Pressed signal. Visibility changes
 * go to the linked 3D button node rather than to this node.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Clipboard.Common;
using Syvelio.UI.Pointer;

namespace Syvelio.UI.Clipboard.VR
{
    [GlobalClass]
    public partial class ClipboardNavigationButton3D : ClipboardNavigationButton
    {
        [Export]
        private Node3D _button;
        [Export]
        private Viewport2DIn3D _viewport;

        public override void _Ready()
        {
            // sanity check
            AssertionExceptionCustom.AssertNotNull(this, _viewport);
            AssertionExceptionCustom.AssertNotNull(this, _button);

            _viewport.PointerEvent += HandlePointerEvent;
        }

        private void HandlePointerEvent(Variant @event)
        {
            // Other pointer event types are ignored. The button type is cast to int because signal
            // arguments are passed as Variants.
            if (@event.As<XrPointerEvent>().EventType == XrPointerEvent.Type.Pressed)
            {
                EmitSignal(SignalName.Pressed, (int)ClipboardNavigationButtonType);
            }
        }

        public override void SetVisible(bool isVisible)
        {
            _button.SetVisible(isVisible);
        }
    }
}
