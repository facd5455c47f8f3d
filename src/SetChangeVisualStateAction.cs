/*
 * Sets an exported ChangeVisualState to a fixed index when performed, and asserts at ready that
 * the reference is assigned so a missing link fails early.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

[GlobalClass]
public partial class SetChangeVisualStateAction : SyvelioAction
{
	[Export] ChangeVisualState _changeVisualState;

	[Export] int _index;

	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _changeVisualState);
	}

	public override void Perform()
	{
		// The inspector value is passed as is, with no range check in this class.
		_changeVisualState.SetVisualStateIndex(_index);
	}
}
