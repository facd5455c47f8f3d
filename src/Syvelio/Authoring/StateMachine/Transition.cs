/*
 * Links a State to its target ToState. It combines its direct SyvelioPredicate children under
 * Operator to decide whether it may fire. When taken, it runs its direct SyvelioAction children.
 */
using System;
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;

namespace Syvelio.Authoring.StateMachine;

[GlobalClass, Icon("./Icons/mediation.svg")]
public partial class Transition : Node
{
	private SyvelioPredicate[] _predicates = [];
	[Export] public State ToState;
	private SyvelioAction[] _actions = [];
	[Export] public PredicateGroupOperator Operator = PredicateGroupOperator.And;

	public override void _Ready()
	{
		base._Ready();
		// ToState must be assigned in the editor; a null fails the assertion here.
		AssertionExceptionCustom.AssertNotNull(this, ToState);
		_predicates = this.GetChildrenOfType<SyvelioPredicate>(recursive: false);
		_actions = this.GetChildrenOfType<SyvelioAction>(recursive: false);
	}
	
	public bool Evaluate()
	{
		// With no predicates the transition always passes, whatever Operator is.
		if (_predicates.Length == 0)
		{
			return true;
		}
		
		switch(Operator)
		{
			case PredicateGroupOperator.And:
				foreach (SyvelioPredicate predicate in _predicates)
				{
					if (!predicate.Evaluate())
					{
						return false;
					}
				}
				return true;
			case PredicateGroupOperator.Or:
				foreach (SyvelioPredicate predicate in _predicates)
				{
					if (predicate.Evaluate())
					{
						return true;
					}
				}
				return false;
			// Exactly one predicate must pass. Results true, false, true reach a count of 2 at the
			// third and return false at once, while true, false, false end at 1 and return true.
			case PredicateGroupOperator.ExclusiveOr:
				int trueCount = 0;
				foreach (SyvelioPredicate predicate in _predicates)
				{
					if (predicate.Evaluate())
					{
						if (++trueCount > 1)
						{
							return false;
						}
					}
				}
				return trueCount == 1;
		}

		// Reached only for an Operator value outside the three handled cases.
		throw new ArgumentOutOfRangeException();
	}
	
	public void TriggerActions()
	{
		foreach (SyvelioAction action in _actions)
		{
			action.Perform();
		}
	}
	
	public Transition()
	{
	}
}

/// <summary>
/// StateMachine only acts on ValidTransition results, taking ToTake; any other TransitionResult
/// means no move.
/// </summary>
public abstract record TransitionResult;
public record ValidTransition(Transition ToTake) : TransitionResult;
