/*
 * Hosts one piece of clipboard content at a time and fades it by tinting an overlay panel.
 */
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Clipboard.Common;

[GlobalClass]
public partial class ClipboardContent2D : Control
{
	[Export] private Panel _fadePanel;
	[Export] private Control _contentContainer;

	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _fadePanel);
		AssertionExceptionCustom.AssertNotNull(this, _contentContainer);
	}

	public void SetAlpha(float alpha)
	{
		// The overlay takes the inverse of alpha: alpha 1 makes the panel fully transparent, and
		// 0.25 gives it alpha 0.75.
		_fadePanel.Modulate = new Color(1, 1, 1, 1 - alpha);
	}

	public void SetContent(Control content)
	{
		foreach (var child in _contentContainer.GetChildren())
		{
			// Children are detached before being freed, so the new content is the container's only
			// child right away rather than after the deferred free.
			_contentContainer.RemoveChild(child);
			child.QueueFree();
		}

		_contentContainer.AddChild(content);
	}
}
