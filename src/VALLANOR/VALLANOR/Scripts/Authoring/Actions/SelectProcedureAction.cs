/*
 * Authoring action that, when performed, sets the procedure type chosen in the editor as the
 * shared ProcedureManager singleton's in-progress procedure.
 */
using VALLANOR.VALLANOR.Tools.Installationtester;
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions
{
    [GlobalClass]
    public partial class SelectProcedureAction : SyvelioAction
    {
        [Export] private ProcedureManager.ProcedureType _procedureType;
        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, ProcedureManager.Singleton);
        }
        
        public override void Perform()
        {
            // This is rechecked on each Perform rather than relying only on the _Ready check,
            // because the singleton is read afresh on every call.
            AssertionExceptionCustom.AssertNotNull(this, ProcedureManager.Singleton);
            ProcedureManager.Singleton.CurrentInProgressProcedure = _procedureType;
        }
    }
}
