/*
 * Authoring action that, when performed, fires the progression manager's reset request.
 */
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions
{
    [GlobalClass]
    public partial class ResetStateMachineProgressionAction : SyvelioAction
    {
        public override void Perform()
        {
            // The null-conditional call makes this a no-op when nothing has subscribed to the
            // request.
            StateMachineProgressionManager.RequestProgressionReset?.Invoke();
        }
    }
}
