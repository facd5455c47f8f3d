/*
 * True when the environment's finished flag equals the exported value, so one node can test either
 * finished or not finished.
 */
using Godot;
using Godot.Bridge;

[GlobalClass]
public partial class TaskEnvironmentFinishedPredicate : TaskEnvironmentPredicate
{
	[Export] private bool _shouldBeFinished;

	protected override bool EvaluatePredicate()
	{
		return (TaskEnvironment.Finished == _shouldBeFinished);
	}
}
