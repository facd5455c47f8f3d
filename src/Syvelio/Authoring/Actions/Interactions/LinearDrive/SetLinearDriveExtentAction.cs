/*
 * Applies a preset line extent to an inspector-assigned linear drive when performed. _Ready
 * asserts that the drive is set, so Perform can call it without a null check.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Authoring.Actions.Interactions.LinearDrive;

/// <summary>
/// Sets the extent of a <see cref="Syvelio.Interaction.Interactions.LinearDriveInteraction"/>.
/// </summary>
[GlobalClass]
public partial class SetLinearDriveExtentAction : SyvelioAction {
	[Export] private LinearDriveInteraction _drive;
	[Export] private Vector3 _newExtentInParentSpace;
	/// <summary>
	/// Passed unchanged as the second argument of SetLineExtent; the drive decides what it does
	/// with it.
	/// </summary>
	[Export] private bool _scaleProgressToRetainMovedDistance;

	public override void _Ready() {
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _drive);
	}

	public override void Perform() {
		_drive.SetLineExtent(_newExtentInParentSpace, _scaleProgressToRetainMovedDistance);
	}
}
