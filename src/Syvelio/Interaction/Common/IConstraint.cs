/*
 * Constrains an interactable on each step, given the elapsed time delta.
 */
using Godot;
using static Godot.Node;

namespace Syvelio.Interaction.Common;

public interface IConstraint {
    public void ConstrainInteractable(Interactable self, double delta);
}
