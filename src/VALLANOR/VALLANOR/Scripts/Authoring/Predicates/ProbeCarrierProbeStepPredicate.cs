/*
 * Reports whether the exported probe carrier is currently at the probe step picked in the
 * inspector, comparing the two on each Evaluate call.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class ProbeCarrierProbeStepPredicate : SyvelioPredicate
{
    [Export] private ProbeCarrier? _probeCarrier;
    [Export] private Probe.ProbeStep _probeStep;

    public override void _Ready()
    {
        base._Ready();
        // The carrier is checked here so that Evaluate can dereference it with the null-forgiving
        // operator.
        AssertionExceptionCustom.AssertNotNull(this, _probeCarrier);
    }

    public override bool Evaluate()
    {
        return _probeCarrier!.CurrentProbeStep == _probeStep;
    }
}
