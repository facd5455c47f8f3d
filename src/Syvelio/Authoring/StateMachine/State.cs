/*
 * Gathers its direct Transition and SyvelioAction children once in _Ready, runs those actions in
 * order when entered, and tells a StateMachine which transition, if any, should fire next.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Utilities;

namespace Syvelio.Authoring.StateMachine;

[GlobalClass, Icon("./Icons/bookmark.svg")]
public partial class State : Node
{
	private Transition[] _transitions = [];
	private SyvelioAction[] _actions = [];

	public bool HasTransitions => _transitions.Length > 0;

	public override void _Ready()
	{
		base._Ready();
		// Only direct children present at _Ready are collected, and their child order sets
		// transition priority.
		_transitions = this.GetChildrenOfType<Transition>(recursive: false);
		_actions = this.GetChildrenOfType<SyvelioAction>(recursive: false);
	}

	public virtual void Enter()
	{
		foreach (SyvelioAction action in _actions) action.Perform();
	}

	/// <summary>
	/// The first transition in child order whose predicates pass wins, even if later ones would
	/// pass too.
	/// </summary>
	public virtual TransitionResult Evaluate()
	{
		foreach (Transition transition in _transitions)
		{
			if (transition.Evaluate())
			{
				return new ValidTransition(transition);
			}
		}
		
		return new InvalidTransition();
	}
	
	/// <summary>
	/// Ignores predicates entirely and picks the first child transition, or InvalidTransition when
	/// there are none.
	/// </summary>
	public virtual TransitionResult GetFirstTransition()
	{
		foreach (Transition transition in _transitions)
		{
			return new ValidTransition(transition);
		}
		
		return new InvalidTransition();
	}


	public Transition[] GetTransitions()
	{
		return _transitions;
	}
	
	public State()
	{
	}
}
