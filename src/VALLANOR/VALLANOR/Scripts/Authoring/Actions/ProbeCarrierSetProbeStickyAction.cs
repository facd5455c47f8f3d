/*
 * Authored action that sets one probe on an editor-assigned carrier to sticky or not sticky.
 * _Ready asserts that the carrier is set, and each Perform passes the exported index and flag to
 * TrySetProbeSticky.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

using global::VALLANOR.VALLANOR.Tools.Probes;

/// <summary>
/// Definition for SyvelioAction, ProbeCarrierSetProbeStickyAction.
/// </summary>
[GlobalClass]
public partial class ProbeCarrierSetProbeStickyAction : SyvelioAction
{
    #region Private fields

    [Export]
    private ProbeCarrier? _probeCarrier;

    [Export]
    private int _probeIndex;

    [Export]
    private bool _makeSticky;

    #endregion Private fields

    #region Public methods

    public override void _Ready()
    {
        base._Ready();

        // The carrier is checked once the node is ready, so Perform can dereference it directly.
        AssertionExceptionCustom.AssertNotNull(this, _probeCarrier);
    }

    public override void Perform()
    {
        _probeCarrier!.TrySetProbeSticky(_probeIndex, _makeSticky);
    }

    #endregion Public methods
}
