/*
 * Godot-exported predicate that is true when a linked ChangeVisualState component's current visual
 * state index equals the configured index; the link is asserted once when the node becomes ready.
 */
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates
{
  [GlobalClass]
  public partial class ChangeVisualStatePredicate : SyvelioPredicate
  {
    [Export]
    private ChangeVisualState _changeVisualState;

    [Export]
    private int _visualStateIndex;

    public override void _Ready()
    {
      base._Ready();

      AssertionExceptionCustom.AssertNotNull(this, _changeVisualState);
    }

    /// <summary>
    /// Exact match only: with _visualStateIndex set to 2, this returns true only while
    /// CurrentVisualStateIndex() returns 2.
    /// </summary>
    public override bool Evaluate()
      => _changeVisualState.CurrentVisualStateIndex() == _visualStateIndex;
  }
}
