/*
 * Passes when the exported short-circuit exercise has been evaluated and its result matches the
 * expected value set in the inspector.
 */
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class ShortCircuitExerciseAnswerEvaluationPredicate : SyvelioPredicate
{
    [Export] private ShortCircuitExercise? _shortCircuitExercise;
    [Export] private bool _expectedResult;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _shortCircuitExercise);
    }

    public override bool Evaluate()
    {
        // Before any evaluation result exists, this returns false, even when the expected result
        // is false.
        return _shortCircuitExercise!.HasEvaluationResult &&
               _shortCircuitExercise.EvaluationResult == _expectedResult;
    }
}
