/*
 * Result type with no data, told apart from other TransitionResult kinds only by its type.
 */
namespace Syvelio.Authoring.StateMachine;

public sealed record InvalidTransition : TransitionResult;
