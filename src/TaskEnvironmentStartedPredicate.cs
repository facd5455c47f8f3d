/*
 * True when the environment's started flag equals the exported value; with it set to false, the
 * predicate holds before the task starts.
 */
using Godot;
using Godot.Bridge;

[GlobalClass]
public partial class TaskEnvironmentStartedPredicate : TaskEnvironmentPredicate
{
	[Export] private bool _shouldBeStarted;

	protected override bool EvaluatePredicate()
	{
		return (TaskEnvironment.Started == _shouldBeStarted);
	}
}
