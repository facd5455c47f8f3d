/*
 * Starts the exported task environment when performed, but only on the server, because the base
 * class's Perform checks that first.
 */
using Godot;
[GlobalClass]
public partial class StartTaskEnvironmentAction : TaskEnvironmentAction
{
    protected override void PerformAction()
    {
        TaskEnvironment.StartTask();
    }
}
