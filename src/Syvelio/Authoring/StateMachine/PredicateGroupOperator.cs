/*
 * Joins a group's predicate results by and, or, or exclusive-or.
 */
namespace Syvelio.Authoring.StateMachine;

public enum PredicateGroupOperator
{
    And, 
    Or, 
    ExclusiveOr,
}
