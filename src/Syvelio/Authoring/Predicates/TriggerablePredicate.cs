/*
 * Holds a one-shot flag that Trigger sets and Reset clears. Evaluate returns it once.
 */
using Godot;

namespace Syvelio.Authoring.Predicates;

[GlobalClass]
public partial class TriggerablePredicate : SyvelioPredicate
{
  private bool _wasTriggered;

  #region Methods

  public void Trigger() => this._wasTriggered = true;

  public void Reset() => this._wasTriggered = false;

  #endregion Methods

  #region SyvelioPredicate implementation

  public override bool Evaluate()
  {
    // Clearing before returning makes two evaluations after one Trigger yield true, then false.
    if (this._wasTriggered)
    {
      this._wasTriggered = false;
      return true;
    }
    else
    {
      return false;
    }
  }
  #endregion
}
