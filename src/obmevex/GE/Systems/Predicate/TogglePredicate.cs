/*
 * Holds true while the assigned toggle's state equals _shouldBeOn, so with the default false it is
 * satisfied while the toggle is off.
 */
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace obmevex.GE.Systems.Predicate;

[GlobalClass]
public partial class TogglePredicate : SyvelioPredicate {
    [Export]
    private Toggle? _toggle;

    [Export]
    private bool _shouldBeOn = false;

    public override void _Ready() {
        base._Ready();
        
        AssertionExceptionCustom.AssertNotNull(this, _toggle);
    }

    public override bool Evaluate() {
        return _toggle.IsOnState == _shouldBeOn;
    }
}
