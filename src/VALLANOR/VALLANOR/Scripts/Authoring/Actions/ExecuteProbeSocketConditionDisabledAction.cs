/*
 * Authoring action that, when performed, asks the exported ProbeCarrierManager to disable its
 * marked probe socket conditions.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class ExecuteProbeSocketConditionDisabledAction : Syvelio.Authoring.Actions.SyvelioAction
{
    [Export] private ProbeCarrierManager _probeCarrierManager;

    public override void _Ready()
    {
        base._Ready();
        // The manager is asserted once at readiness, because Perform calls it directly.
        AssertionExceptionCustom.AssertNotNull(this, _probeCarrierManager);
    }

    public override void Perform()
    {
        _probeCarrierManager.DisableAllMarkedProbeSocketConditions();
    }
}
