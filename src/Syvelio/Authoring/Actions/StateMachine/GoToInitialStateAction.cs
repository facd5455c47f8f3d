using Godot;
using Syvelio.Authoring.StateMachine;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.StateMachine;

/// <summary>
/// An action that calls GoToInitialState on the given target state machine.
/// </summary>
[GlobalClass]
public partial class GoToInitialStateAction : SyvelioAction
{
    [Export] private Syvelio.Authoring.StateMachine.StateMachine _stateMachine;
    
    /// <summary>
    /// We have this call GoToInitialState instead of statemachine._Ready, to allow us to control the destination via
    /// a state chart.
    /// </summary>
    public override void Perform()
    {
        _stateMachine.GoToInitialState();
    }

    public override void _Ready()
    {
        base._Ready();
        
        // Asserted at load so a missing reference surfaces when the scene starts, not when the
        // action is first performed.
        AssertionExceptionCustom.AssertNotNull(this, _stateMachine);
    }   
}
