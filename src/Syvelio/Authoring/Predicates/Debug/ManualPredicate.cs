/*
 * Predicate whose result is only the exported flag, set by hand in the inspector.
 */
using Godot;

namespace Syvelio.Authoring.Predicates.Debug;

[GlobalClass]
public partial class ManualPredicate : SyvelioPredicate
{
    [Export] private bool _fulfilled;

    public override bool Evaluate() => _fulfilled;
}
