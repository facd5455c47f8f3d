/*
 * Scene action that, when performed, assigns an exported state value to an exported
 * ShortCircuitExercise; the exercise reference is checked once, when the node is ready.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

/// <summary>
/// Action to set the state of a ShortCircuitExercise.
/// </summary>
[GlobalClass]
public partial class ShortCircuitExerciseSetStateAction : SyvelioAction
{
    [Export] private ShortCircuitExercise _shortCircuitExercise;
    [Export] private ShortCircuitExercise.ShortCircuitExerciseState _state;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _shortCircuitExercise);
    }

    public override void Perform()
    {
        // The same inspector-chosen state is assigned on every Perform call, because Perform takes
        // no arguments.
        _shortCircuitExercise.State = _state;
    }
}
