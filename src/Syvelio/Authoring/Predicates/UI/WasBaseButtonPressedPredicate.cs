/*
 * Turns a button's Pressed signal into a flag that Evaluate reports once. If Evaluate does not
 * read the flag, it lapses after two processed frames.
 */
using Godot;

namespace Syvelio.Authoring.Predicates.UI;

[GlobalClass]
public partial class WasBaseButtonPressedPredicate : SyvelioPredicate
{
  private bool _wasPressed;

  [Export] private BaseButton _button;

  public override void _Ready()
  {
    base._Ready();
    this._button.Pressed += this.OnButtonPressed;
  }

  private void OnButtonPressed()
  {
    this._wasPressed = true;
    // Started without awaiting, so the press handler returns at once.
    this.Reset();
  }

  private async void Reset()
  {
    // Two ProcessFrame waits give evaluators the current and next frame to see the press.
    await this.ToSignal(this.GetTree(), SceneTree.SignalName.ProcessFrame);
    await this.ToSignal(this.GetTree(), SceneTree.SignalName.ProcessFrame);
    this._wasPressed = false;
  }

  #region SyvelioPredicate implementation

  public override bool Evaluate()
  {
    // Reading clears the flag, so each press gives at most one true.
    bool returnValue = this._wasPressed;
    this._wasPressed = false;

    return returnValue;
  }

  #endregion
}
