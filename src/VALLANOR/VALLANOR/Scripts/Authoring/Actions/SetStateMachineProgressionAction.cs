using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

/// <summary>
/// An action to request state machine progression.
/// </summary>
[GlobalClass]
public partial class SetStateMachineProgressionAction : SyvelioAction
{
    public override void Perform()
    {
        // Progression is only requested while the traverser is not already traversing, so a step
        // run during traversal cannot start a second progression.
        if (!StateMachineTraverser.IsTraversing)
        {
            StateMachineProgressionManager.RequestProgression?.Invoke(this);
        }
    }
}
