/*
 * Inverts the result of its first child predicate, which is read once in _Ready; any further
 * children are ignored.
 */
#nullable enable
using Syvelio.Foundation.Debug;
using Godot;

namespace Syvelio.Authoring.Predicates.Nested;

[GlobalClass]
public partial class NegationPredicate : SyvelioPredicate
{
    private SyvelioPredicate _predicate;
    
    public override void _Ready()
    {
        base._Ready();
        
        _predicate = GetChild<SyvelioPredicate>(0);
        AssertionExceptionCustom.AssertNotNull(this, _predicate);
    }

    public override bool Evaluate()
    {
        return !_predicate.Evaluate();
    }
}
