/*
 * Reports whether any probe of the carrier's current procedure sits in the socket that owns the
 * exported condition and also passes that condition's color and enabled checks.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class ProbeSocketConditionFulfilledPredicate : SyvelioPredicate
{
    [Export] private ProbeCarrier? _probeCarrier;
    [Export] private ProbeSocketCondition? _probeSocketCondition;
    private ProbeSocket? _probeSocket;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _probeCarrier);
        AssertionExceptionCustom.AssertNotNull(this, _probeSocketCondition);
        // The socket is the condition node's direct parent, so the condition has to be placed
        // under a ProbeSocket in the scene.
        _probeSocket = _probeSocketCondition!.GetParent<ProbeSocket>();
        AssertionExceptionCustom.AssertNotNull(this, _probeSocket);
    }

    public override bool Evaluate()
    {
        // Check if any of the current probes are placed in the socket
        foreach (var probe in _probeCarrier!.CurrentProcedureProbes)
        {
            if (!probe.IsSocketed) continue;
            // Probes whose socket cannot be resolved, or that sit in a different socket, are
            // skipped.
            if (!ProbeHelper.TryGetSocket(_probeCarrier, probe, out var socket) ||
                socket != _probeSocket) continue;
            if (_probeSocketCondition!.CheckColor(probe.Color) && _probeSocketCondition.CheckEnabled(true))
                return true;
        }

        return false;
    }
}
