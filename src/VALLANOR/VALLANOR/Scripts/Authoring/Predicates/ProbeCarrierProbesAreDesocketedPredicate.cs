/*
 * A condition that holds when no probe on the assigned probe carrier is socketed.
 */
using System.Linq;
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class ProbeCarrierProbesAreDesocketedPredicate : SyvelioPredicate
{
    [Export] private ProbeCarrier _probeCarrier;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _probeCarrier);
    }

    public override bool Evaluate()
    {
        // All returns true for an empty probe collection, so a carrier with no probes counts as
        // desocketed.
        return _probeCarrier.AllProbes.All(probe => !probe.IsSocketed);
    }
}
