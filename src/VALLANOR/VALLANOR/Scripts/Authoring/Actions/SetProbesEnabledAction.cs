/*
 * Passes a probe-step selection and a reset flag to a ProbeCarrierManager, which applies the
 * enabled state to its probes when the action is performed.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Syvelio.Foundation.Debug;
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class SetProbesEnabledAction: SyvelioAction
{
    [Export] private ProbeCarrierManager _probeCarrierManager;
    [Export] private Probe.ProbeStep _probeSelection;
    /// <summary>
    /// Defaults to true, so connections are reset unless the scene turns this off.
    /// </summary>
    [Export] private bool _resetAllProbeConnections = true;
    
    public override void Perform()
    {
        _probeCarrierManager.SetProbesEnabledState(_probeSelection, _resetAllProbeConnections);
    }
}
