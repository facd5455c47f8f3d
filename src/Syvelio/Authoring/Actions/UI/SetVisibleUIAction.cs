/*
 * Shows or hides the exported canvas item when Perform runs, after _Ready checks that it is
 * assigned.
 */
using Godot;
using Syvelio.Foundation.Debug;

#nullable enable

namespace Syvelio.Authoring.Actions.UI;

[GlobalClass]
public partial class SetVisibleUIAction : SyvelioAction
{
	[Export]
	private CanvasItem? _canvasItem;

	[Export]
	private bool _setVisible;

	public override void _Ready()
	{
		base._Ready();

		// Validation:
		AssertionExceptionCustom.AssertNotNull(this, _canvasItem);
	}

	public override void Perform()
	{
		// The null-forgiving operator relies on the _Ready null check having run first.
		_canvasItem!.SetVisible(_setVisible);
	}
}
