/*
 * Binds a hinge drive to the shared drive-progress comparison, exposing drive, comparator and
 * threshold to the inspector.
 */
using Godot;
using Syvelio.Authoring.Predicates.Interaction.Drive;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Authoring.Predicates.HingeDrive;

[GlobalClass]
public partial class HingeDriveProgressPredicate : DriveProgressPredicate
{
    [Export] HingeDriveInteraction Drive { get; set; }
    protected override DriveInteraction DriveInteraction => Drive;

    [Export] protected override ProgressComparator Comparator { get; set; }
    /// <summary>
    /// The range hint keeps the inspector value between 0 and 1.
    /// </summary>
    [Export(PropertyHint.Range, "0,1")] protected override float Progress { get; set; }

    public override void _Ready()
    {
        base._Ready();
        // Runs after the base setup, so a missing drive fails at ready time rather than later in
        // Evaluate.
        AssertionExceptionCustom.AssertNotNull(this, Drive);
    }
}
