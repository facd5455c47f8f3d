/*
 * Steps through State nodes each frame. _Ready enters the initial state, and _Process asks the
 * current state for a passing transition. When one passes, it runs that transition's actions and
 * then enters the target state. A state without transitions is final, so the current state is
 * cleared and processing stops, which makes HasReachedEnd true. The _owner setting decides which
 * peer runs the machine; elsewhere, processing is turned off and entering states does nothing.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;

namespace Syvelio.Authoring.StateMachine;

[GlobalClass, Icon("./Icons/change_circle.svg")]
public partial class StateMachine : Node
{
	[Export]
	private StateMachineOwner _owner = StateMachineOwner.Server;

	[Export] private State _initialState;

	private State _currentState;

	public bool HasReachedEnd => _currentState is null;
	
	private IPlatformInfo _platformInfo;

	public override void _Ready()
	{
		_platformInfo = AppServiceLocator.Get<IPlatformInfo>();
		
		if (!ShouldRunInThisMultiplayerContext())
		{
			SetProcess(false);
			return;
		}

		base._Ready();

		// _initialState must be assigned in the editor; a null fails here before any state is
		// entered.
		AssertionExceptionCustom.AssertNotNull(this, _initialState);
		EnterState(_initialState);
	}

	public override void _Process(double delta)
	{
		base._Process(delta);

		if (_currentState?.Evaluate() is ValidTransition validTransition)
		{
			// Transition actions run before the target state's own Enter actions.
			validTransition.ToTake.TriggerActions();
			EnterState(validTransition.ToTake.ToState);
		}
	}
	
	private void EnterState(State state)
	{
		// GoToState and SkipCurrentState also come through here, so the multiplayer check is
		// repeated for them.
		if (!ShouldRunInThisMultiplayerContext())
			return;
		
		Log.Write($"{Name} entering state {state.Name}", LogLevel.Debug, LogContext.None, true);
		
		_currentState = state;
		_currentState.Enter();

		if (!_currentState.HasTransitions)
		{
			Log.Write($"{Name} reached a final state {_currentState.Name}", LogLevel.Debug, LogContext.None, true);
			// With no current state, _Process and SkipCurrentState do nothing until GoToState or
			// GoToInitialState restarts the machine.
			_currentState = null;
			SetProcess(false);
			return;
		}
		
		SetProcess(true);
		
	}

	public void GoToState(State toState)
	{
		Log.Write(_currentState == null ? $"{Name} transitioning to {toState.Name}" : $"{Name} transitioning from {_currentState.Name} to {toState.Name}", LogLevel.Debug, LogContext.None, true);
		EnterState(toState);
	}

	public void GoToInitialState()
	{
		GoToState(_initialState);
	}

	private bool ShouldRunInThisMultiplayerContext()
	{
		// Server machines run only on the multiplayer authority, Client machines only where a
		// local player exists, and any other owner value runs everywhere.
		return _owner switch
		{
			StateMachineOwner.Server => this.IsMultiplayerAuthority(),
			StateMachineOwner.Client => _platformInfo.HasLocalPlayer,
			_ => true
		};
	}
	
	public State GetCurrentState()
	{
		return _currentState;
	}
	
	public void SkipCurrentState()
	{
		// Forces the first child transition whatever its predicates say; does nothing once the end
		// is reached.
		if (_currentState?.GetFirstTransition() is ValidTransition validTransition)
		{
			validTransition.ToTake.TriggerActions();
			EnterState(validTransition.ToTake.ToState);
		}
	}

	public StateMachine()
	{
	}
}
