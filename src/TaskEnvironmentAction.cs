/*
 * Base for actions that change an exported task environment: subclasses supply PerformAction, and
 * Perform runs it on the multiplayer server only.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
[GlobalClass]
public abstract partial class TaskEnvironmentAction : SyvelioAction
{
	[Export] protected TaskEnvironment TaskEnvironment;
	
	public override void _Ready()
	{
		// The parent's ready logic runs before the null assertion.
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, TaskEnvironment);
	}
	
	protected abstract void PerformAction();
	public override void Perform()
	{
		// Clients only log a warning and change nothing, so task state is changed only by the
		// server.
		if (Multiplayer.IsServer())
		{
			PerformAction();
		}
		else
		{
			Log.Write(
				"A TaskEnvironmentAction was performed in a client-side context. This action should only happen in server code. Ignoring.",
				LogLevel.Warning
			);
		}
	}
}
