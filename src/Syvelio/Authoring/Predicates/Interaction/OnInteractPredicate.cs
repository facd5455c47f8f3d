/*
 * Turns true once the exported interactable raises OnStart, and stays true because nothing here
 * clears the flag; Evaluate reports it only on the multiplayer authority.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;

namespace Syvelio.Authoring.Predicates.Interaction;

public partial class OnInteractPredicate : SyvelioPredicate
{
    [Export]
    private Syvelio.Interaction.Common.Interactable _interactable;
    private bool _hadInteractor;

    public override void _Ready()
    {
        base._Ready();
        this.AssertNotNull(_interactable);
        // Paired with the unsubscribe in _ExitTree, so the handler is removed when the node leaves
        // the tree.
        _interactable.OnStart += OnStartInteract;
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        _interactable.OnStart -= OnStartInteract;
    }

    private void OnStartInteract()
    {
        _hadInteractor = true;
    }

    public override bool Evaluate()
    {
        // Non-authority peers always get false, even after an interaction has started.
        if (!IsMultiplayerAuthority())
        {
            return false;
        }

        return _hadInteractor;
    }
}
