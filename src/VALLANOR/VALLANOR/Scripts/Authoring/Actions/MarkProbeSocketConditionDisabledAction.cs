/*
 * An action that marks a probe socket condition as disabled when it is performed. If a carrier
 * manager is assigned, it hands the condition to that manager. Otherwise it sets the condition's
 * flag directly from _setDisabled.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;
using Godot.Collections;
using VALLANOR.VALLANOR.Tools.Probes;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class MarkProbeSocketConditionDisabledAction : SyvelioAction
{
    [Export]
    private ProbeCarrierManager _probeCarrierManager;
    [Export]
    private ProbeSocketCondition _probeSocketCondition;
    [Export]
    private bool _setDisabled = false;

    public override void _Ready()
    {
        base._Ready();

        // Only the condition is required here. The manager may stay null, and a null manager
        // selects the direct path in Perform.
        AssertionExceptionCustom.AssertNotNull(this, _probeSocketCondition);
    }

    public override void Perform()
    {
        if (_probeCarrierManager != null)
        {
            // No flag is passed on this path, so _setDisabled has no effect when a manager is
            // assigned.
            _probeCarrierManager.MarkProbeSocketConditionDisabled(_probeSocketCondition);
        }
        else
        {
            _probeSocketCondition.SetConditionDisabled(_setDisabled);
        }
    }
}
