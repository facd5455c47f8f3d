/*
 * Authoring action that either zeroes the assigned Counter's CurrentCount or adds one to it when
 * performed, with the choice set by an exported enum.
 */
using System;
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class CounterAction : Syvelio.Authoring.Actions.SyvelioAction
{
    private enum CounterActionType
    {
        Reset,
        Increment
    }

    [Export] private Counter _counter;
    [Export] private CounterActionType _counterActionType;

    public override void _Ready()
    {
        base._Ready();
        // Asserts that _counter is assigned once base setup has run, since Perform reads and
        // writes it with no further guard.
        Syvelio.Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this, _counter);
    }

    public override void Perform()
    {
        // Increment reads the current value first, so a count of 4 becomes 5. Any enum value
        // outside the two cases throws.
        _counter.CurrentCount = _counterActionType switch
        {
            CounterActionType.Reset => 0,
            CounterActionType.Increment => _counter.CurrentCount + 1,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
