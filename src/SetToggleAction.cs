/*
 * Sets an exported Toggle to a fixed on or off state when performed, and asserts at ready that the
 * toggle is assigned.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

[GlobalClass]
public partial class SetToggleAction : SyvelioAction
{
	[Export] Toggle _toggle;

	[Export] bool _isOn;

	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _toggle);
	}

	public override void Perform()
	{
		_toggle.SetIsOnState(_isOn);
	}
}
