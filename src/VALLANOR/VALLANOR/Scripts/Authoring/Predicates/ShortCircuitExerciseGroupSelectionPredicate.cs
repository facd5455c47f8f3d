/*
 * Passes while the exported short-circuit exercise has the light group chosen in the inspector
 * selected.
 */
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class ShortCircuitExerciseGroupSelectionPredicate : SyvelioPredicate
{
    [Export] private ShortCircuitExercise? _shortCircuitExercise;
    [Export] private int _group;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _shortCircuitExercise);
    }

    public override bool Evaluate()
    {
        // The group is compared as a plain integer with no range check, so a number the exercise
        // never selects keeps this false.
        return _shortCircuitExercise!.SelectedLightGroup == _group;
    }
}
