/*
 * A condition that holds when the probe carrier reports both its external device condition as
 * fulfilled and its probes as socketed correctly.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class ProbeCarrierProbesAreSocketedPredicate : SyvelioPredicate
{
    [Export] private ProbeCarrier _probeCarrier;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _probeCarrier);
    }

    public override bool Evaluate()
    {
        // The && short-circuits, so ProbesAreSocketedCorrectly is not called when the external
        // device check returns false.
        return _probeCarrier.ExternalDeviceConditionIsFulfilled() && _probeCarrier.ProbesAreSocketedCorrectly();
    }
}
