/*
 * Authored action whose Perform call forwards to the editor-assigned probe carrier's
 * ResetProbeSticky, passing no arguments of its own.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

using global::VALLANOR.VALLANOR.Tools.Probes;

/// <summary>
/// Definition for SyvelioAction, ProbeCarrierResetProbeStickyAction.
/// </summary>
[GlobalClass]
public partial class ProbeCarrierResetProbeStickyAction : SyvelioAction
{
    #region Private fields

    /// <summary>
    /// Must be assigned in the Godot editor before Perform runs, since Perform dereferences it
    /// directly.
    /// </summary>
    [Export]
    private ProbeCarrier? _probeCarrier;

    #endregion Private fields

    #region Public methods

    public override void Perform()
    {
        _probeCarrier!.ResetProbeSticky();
    }

    #endregion Public methods
}
