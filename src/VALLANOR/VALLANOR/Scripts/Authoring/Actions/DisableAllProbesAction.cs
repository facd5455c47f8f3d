/*
 * Authoring action whose Perform only hands off to the exported ProbeCarrierManager's
 * DisableAllProbes call.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class DisableAllProbesAction : Syvelio.Authoring.Actions.SyvelioAction
{
    [Export] private ProbeCarrierManager _probeCarrierManager;

    public override void Perform()
    {
        _probeCarrierManager.DisableAllProbes();
    }
}
