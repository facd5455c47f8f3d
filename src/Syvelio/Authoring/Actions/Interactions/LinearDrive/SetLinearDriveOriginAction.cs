/*
 * Moves the line origin of an inspector-assigned linear drive to a preset parent-space point when
 * performed, after _Ready has asserted that the drive is assigned.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Authoring.Actions.Interactions.LinearDrive;

/// <summary>
/// Sets the origin of a <see cref="LinearDriveInteraction"/>.
/// </summary>
[GlobalClass]
public partial class SetLinearDriveOriginAction : SyvelioAction {
	[Export] private LinearDriveInteraction _drive;
	/// <summary>
	/// Passed to SetLineOrigin as given, with no conversion out of parent space here.
	/// </summary>
	[Export] private Vector3 _newOriginInParentSpace;

	public override void _Ready() {
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _drive);
	}

	public override void Perform() {
		_drive.SetLineOrigin(_newOriginInParentSpace);
	}
}
