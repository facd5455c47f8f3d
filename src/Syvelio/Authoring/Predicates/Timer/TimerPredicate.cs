/*
 * Compares whether an exported Godot timer is counting down against an expected running state.
 * Evaluate reads it on demand and keeps no state of its own.
 */
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Predicates.Timer;

[GlobalClass]
public partial class TimerPredicate : SyvelioPredicate
{
  #region Fields

  [Export] private Godot.Timer _timer;
  [Export] private bool _shouldBeRunning;

  #endregion

  #region Methods

  public override void _Ready()
  {
    base._Ready();

    // Checks that a timer was assigned, since Evaluate reads it without a null check.
    AssertionExceptionCustom.AssertNotNull(this, this._timer);
  }

  #endregion Methods

  #region SyvelioPredicate implementation

  /// <summary>
  /// Running means TimeLeft above zero, so a stopped timer matches only when _shouldBeRunning is
  /// false.
  /// </summary>
  public override bool Evaluate()
    => (this._timer.TimeLeft > 0) == this._shouldBeRunning;

  #endregion
}
