/*
 * Base for predicates on an exported task environment: it asserts at ready that the environment is
 * assigned and passes Evaluate on to the subclass's EvaluatePredicate.
 */
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

[GlobalClass]
public abstract partial class TaskEnvironmentPredicate : SyvelioPredicate
{
	[Export] protected TaskEnvironment TaskEnvironment;

	public override void _Ready()
	{
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, TaskEnvironment);
	}

	public override bool Evaluate()
	{
		return EvaluatePredicate();
	}

	protected abstract bool EvaluatePredicate();
}
