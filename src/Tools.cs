/*
 * Base for scene tools that carry a state machine and a reset.
 */
using Godot;
using Syvelio.Authoring.StateMachine;

public abstract partial class Tools : Node3D
{
    [Export] protected StateMachine StateMachine;

    public abstract void ResetState();
}
