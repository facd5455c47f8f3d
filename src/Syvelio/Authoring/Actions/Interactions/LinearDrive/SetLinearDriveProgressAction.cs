using Godot;
using Syvelio.Authoring.Actions.Interactions.Drive;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Authoring.Actions.Interactions.LinearDrive;

/// <summary>
/// An action that sets the progress of a <see cref="LinearDriveInteraction"/>.
/// The progress is set predicted on the client, or directly on the server.
/// </summary>
[GlobalClass]
public partial class SetLinearDriveProgressAction : SetDriveProgressAction {
	[Export] protected LinearDriveInteraction Drive { get; set; }
	/// <summary>
	/// The range limits only editor input; nothing in this class clamps the value.
	/// </summary>
	[Export(PropertyHint.Range, "0,1")] protected override float Progress { get; set; }


	public override void _Ready() {
		base._Ready();
		// Only checked at start-up; a Drive assigned later is not checked again.
		AssertionExceptionCustom.AssertNotNull(this, Drive);
	}

	public override void Perform() {
		Drive.SetProgressPredictedOrServer(Progress);
	}
}
