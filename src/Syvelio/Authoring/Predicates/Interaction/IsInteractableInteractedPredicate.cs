/*
 * Reports whether a configured interactable currently has a valid interactor and compares that
 * against an exported expected state. It gives a real answer only on the multiplayer authority.
 */
#nullable enable
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Godot;

namespace Syvelio.Authoring.Predicates.Interaction;

[GlobalClass]
public partial class IsInteractableInteractedPredicate : SyvelioPredicate
{
    [Export] private Syvelio.Interaction.Common.Interactable _interactable;
    [Export] private bool _isInteracted; // If false, then will return true only if unclaimed
    
    public override void _Ready()
    {
        base._Ready();
        
        // The assertion runs once when the node becomes ready, so Evaluate can dereference
        // _interactable without checking it.
        AssertionExceptionCustom.AssertNotNull(this, _interactable);
    }

    public override bool Evaluate()
    {
        if (!IsMultiplayerAuthority())
        {
            Log.Write(
                "Tried to evaluate a IsInteractableInteractedPredicate in a client-side context, but it only works on servers.",
                LogLevel.Warning, onlyOnce: true);
            return false;
        }
            
        // A null or freed interactor counts as not interacted, so with _isInteracted false that
        // case yields true.
        return IsInstanceValid(_interactable.Interactor) == _isInteracted;
    }
}
