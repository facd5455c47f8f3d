/*
 * Side that owns a state machine: server or client.
 */
namespace Syvelio.Authoring.StateMachine;

public enum StateMachineOwner
{
    Server,
    Client
}
