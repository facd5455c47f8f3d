/*
 * Compares a drive's progress against a threshold, and subclasses supply the drive, comparator and
 * threshold.
 */
using Godot;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Authoring.Predicates.Interaction.Drive;

public abstract partial class DriveProgressPredicate : SyvelioPredicate
{
    protected abstract ProgressComparator Comparator { get; set; }
    protected abstract float Progress { get; set; }

    protected abstract DriveInteraction DriveInteraction { get; }

    /// <summary>
    /// Both tests are strict, so with threshold 0.5 and progress exactly 0.5, neither Above nor
    /// Below holds; any other comparator value gives false.
    /// </summary>
    public override bool Evaluate() => Comparator switch
    {
        ProgressComparator.Above => DriveInteraction.ProgressPredictedOrServer > Progress,
        ProgressComparator.Below => DriveInteraction.ProgressPredictedOrServer < Progress,
        _ => false
    };
}
