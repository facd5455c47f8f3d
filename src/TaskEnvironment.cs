/*
 * Tracks a task's lifecycle with two synchronized flags, Started and Finished, which the start and
 * finish calls set as opposites, while a reset clears both and returns the exported state machine
 * to its initial state.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Authoring.StateMachine;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

public partial class TaskEnvironment : Node3D, ISynchronizable
{
    [Export]
    private StateMachine _stateMachine;

    public bool Started;
    public bool Finished;

    public override void _Ready()
    {
        base._Ready();

        // The state machine must be assigned here because ResetTask calls into it without a null
        // check.
        AssertionExceptionCustom.AssertNotNull(this, _stateMachine);

        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
    }

    public void StartTask()
    {
        Started = true;
        Finished = false;
    }

    public void FinishTask()
    {
        Started = false;
        Finished = true;
    }

    public void ResetTask()
    {
        Started = false;
        Finished = false;
        _stateMachine.GoToInitialState();
    }

    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield return new SynchronizableProperty(nameof(Started), false, this);
        yield return new SynchronizableProperty(nameof(Finished), false, this);
    }
}
