/*
 * A Socket that, on the multiplayer authority, sockets an exported interactable once the base
 * socket's _Ready has run.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class SocketWithAutoSocket : Socket
{
    [Export]
    private Interactable _interactableToSocket;
    
    public override void _Ready()
    {
        base._Ready();
        
        // Clients skip this step, and with no interactable assigned the socket starts empty.
        if (IsMultiplayerAuthority() && _interactableToSocket != null)
        {
            ServerSocketInteractable(_interactableToSocket);
        }
    }
}
