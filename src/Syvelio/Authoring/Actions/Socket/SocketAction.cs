/*
 * Places an inspector-assigned Interactable into an inspector-assigned Socket when this action is
 * performed. Both references are checked in _Ready, so Perform uses them without null guards. The
 * socketing call runs only where this node's multiplayer authority is local; other peers log a
 * warning instead.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;

namespace Syvelio.Authoring.Actions.Socket;

/// <summary>
/// An action that socketes the given Interactable into the given socket.
/// </summary>
[GlobalClass]
public partial class SocketAction : SyvelioAction
{
    [Export] private Interaction.InteractionAreas.Socket _socket;
    [Export] private Interaction.Common.Interactable _interactable;
    
    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _socket);
        AssertionExceptionCustom.AssertNotNull(this, _interactable);
    }

    public override void Perform()
    {
        if (IsMultiplayerAuthority())
        {
            // Like DesocketAction, this changes socket contents only on the authority peer.
            _socket.ServerSocketInteractable(_interactable);
        }
        else
        {
            Log.Write("A SocketAction was performed in a client-side context. Socketing should only happen " +
                      "in server code. Ignoring.", LogLevel.Warning, LogContext.None, true);
        }
    }
}
