/*
 * Godot-exported predicate that is true while the assigned ProbeSocket reports IsSocketed; the
 * socket reference is asserted as non-null when the node becomes ready.
 */
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.SituationState
{
  [GlobalClass]
  public partial class SocketHasProbeSocketedInteractablePredicate : SyvelioPredicate
  {
    [Export]
    public ProbeSocket ProbeSocket;

    public override void _Ready()
    {
      base._Ready();

      AssertionExceptionCustom.AssertNotNull(this, ProbeSocket);
    }

    /// <summary>
    /// Reads the socket's live flag on every call; no result is cached between evaluations.
    /// </summary>
    public override bool Evaluate()
      => ProbeSocket.IsSocketed;
  }
}
