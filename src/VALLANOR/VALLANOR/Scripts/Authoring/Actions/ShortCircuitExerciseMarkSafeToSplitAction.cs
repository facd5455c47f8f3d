using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

/// <summary>
/// Action to mark the current situation as safe to split in a ShortCircuitExercise.
/// </summary>
[GlobalClass]
public partial class ShortCircuitExerciseMarkSafeToSplitAction : SyvelioAction
{
    [Export] private ShortCircuitExercise _shortCircuitExercise;

    public override void _Ready()
    {
        base._Ready();

        // The exercise is only checked once the node is ready; Perform itself does no null check.
        AssertionExceptionCustom.AssertNotNull(this, _shortCircuitExercise);
    }

    public override void Perform()
    {
        // Runs against whichever situation the exercise holds as current at the moment the step
        // fires.
        _shortCircuitExercise.MarkCurrentSituationSafeToSplit();
    }
}
