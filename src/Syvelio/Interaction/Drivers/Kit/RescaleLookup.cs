using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions.RescaleInteraction;

namespace Syvelio.Interaction.Drivers.Kit;

/// <summary>
/// Finds the <see cref="RescaleInteraction"/> a given corner handle belongs to, by
/// walking up the tree and checking the children of each ancestor.
/// </summary>
public static class RescaleLookup
{
    public static RescaleInteraction FindRescaleFor(Interactable handle)
    {
        // The nearest ancestor is searched first, so the closest matching controller wins; null if
        // none is found up to the root.
        for (Godot.Node ancestor = handle.GetParentOrNull<Godot.Node>(); ancestor != null; ancestor = ancestor.GetParentOrNull<Godot.Node>())
        {
            // The controller need not be an ancestor itself, only a child of one.
            foreach (var sibling in ancestor.GetChildren())
            {
                if (sibling is RescaleInteraction rescale && rescale.IsHandle(handle))
                {
                    return rescale;
                }
            }
        }
        return null;
    }
}
