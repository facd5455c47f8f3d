/*
 * Base for clipboard navigation buttons, each exporting a button type, declaring a Pressed signal
 * carrying it, and leaving visibility handling to subclasses.
 */
using Godot;

namespace Syvelio.UI.Clipboard.Common;

public abstract partial class ClipboardNavigationButton : Node
{
	[Signal]
	public delegate void PressedEventHandler(ClipboardNavigationButtonType clipboardNavigationButtonType);
	[Export] public ClipboardNavigationButtonType ClipboardNavigationButtonType;
	public abstract void SetVisible(bool isVisible);
}
