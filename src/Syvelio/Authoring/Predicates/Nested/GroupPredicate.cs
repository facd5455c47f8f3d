/*
 * Combines its child predicates with an exported operator. The children are gathered once in
 * _Ready, so predicates added or removed later are not seen.
 */
#nullable enable
using System;
using Godot;
using Syvelio.Authoring.StateMachine;
using Syvelio.Utilities;

namespace Syvelio.Authoring.Predicates.Nested;

[GlobalClass]
public partial class GroupPredicate : SyvelioPredicate
{
    [Export] public PredicateGroupOperator Operator;

    private SyvelioPredicate[] _predicates = Array.Empty<SyvelioPredicate>();
    
    public override void _Ready()
    {
        base._Ready();
        
        _predicates = this.GetChildrenOfType<SyvelioPredicate>();
    }

    public override bool Evaluate()
    {
        // An empty group counts as satisfied for every operator, including Or and ExclusiveOr.
        if (_predicates.Length == 0)
            return true;
        
        switch (Operator)
        {
            case PredicateGroupOperator.And:
                // Stops at the first false child, so later children are not evaluated.
                foreach (var predicate in _predicates)
                {
                    if (!predicate.Evaluate())
                        return false;
                }

                return true;
            case PredicateGroupOperator.Or:
                foreach (var predicate in _predicates)
                {
                    if (predicate.Evaluate())
                        return true;
                }

                return false;
            case PredicateGroupOperator.ExclusiveOr:
                // Exactly one true child is required. With results true, false, true, the second
                // true returns false at once, and no true child also gives false.
                var trueCount = 0;

                foreach (var predicate in _predicates)
                {
                    if (!predicate.Evaluate())
                        continue;

                    trueCount++;

                    if (trueCount > 1)
                        return false;
                }
                
                return trueCount == 1;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
