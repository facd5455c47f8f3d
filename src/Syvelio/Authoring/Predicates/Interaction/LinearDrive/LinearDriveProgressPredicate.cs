/*
 * Binds a linear drive to the shared drive-progress comparison, exposing drive, comparator and
 * threshold to the inspector.
 */
using Godot;
using Syvelio.Authoring.Predicates.Interaction.Drive;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Authoring.Predicates.Interaction.LinearDrive;

[GlobalClass]
public partial class LinearDriveProgressPredicate : DriveProgressPredicate
{
    [Export] LinearDriveInteraction Drive { get; set; }
    /// <summary>
    /// Returns the narrower linear drive type, which still satisfies the base's DriveInteraction
    /// property.
    /// </summary>
    protected override LinearDriveInteraction DriveInteraction => Drive;

    [Export] protected override ProgressComparator Comparator { get; set; }
    /// <summary>
    /// The range hint keeps the inspector value between 0 and 1.
    /// </summary>
    [Export(PropertyHint.Range, "0,1")] protected override float Progress { get; set; }

    public override void _Ready()
    {
        base._Ready();
        // Fails at ready time when no drive is assigned.
        AssertionExceptionCustom.AssertNotNull(this, Drive);
    }
}
