/*
 * Finishes the exported task environment when performed; the base class's Perform lets this run
 * only on the server.
 */
using Godot;
[GlobalClass]
public partial class FinishTaskEnvironmentAction : TaskEnvironmentAction
{
    protected override void PerformAction()
    {
        TaskEnvironment.FinishTask();
    }
}
