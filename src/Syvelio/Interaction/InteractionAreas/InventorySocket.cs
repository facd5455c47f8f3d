/*
 * Accepts only interactors owned by the peer that held this socket's authority when it readied.
 */
using Godot;
using Syvelio.Interaction.Common;

namespace Syvelio.Interaction.InteractionAreas
{
    [GlobalClass]
    public partial class InventorySocket : Socket
    {
        private int _owner;

        protected override bool IsValidInteractableForArea(Interactable interactable, RemoteInteractor interactor)
        {
            return _owner == interactor?.GetMultiplayerAuthority();
        }

        public override void _Ready()
        {
            base._Ready();
            // Read before authority moves to the server, peer 1, on the next line.
            _owner = GetMultiplayerAuthority();
            SetMultiplayerAuthority(1);
        }
    }
}
