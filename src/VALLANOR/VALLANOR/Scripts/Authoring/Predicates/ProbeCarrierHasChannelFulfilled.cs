/*
 * Reports whether the probe carrier's current combination channel equals the channel set in the
 * editor, after _Ready asserts that the carrier is assigned.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class ProbeCarrierHasChannelFulfilled : SyvelioPredicate
{
    [Export] private ProbeCarrier _probeCarrier;
    [Export] private int _channel;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _probeCarrier);
    }

    public override bool Evaluate()
    {
        // This is an exact integer comparison, so any other channel value gives false.
        return _probeCarrier.CurrentCombinationChannel == _channel;
    }
}
