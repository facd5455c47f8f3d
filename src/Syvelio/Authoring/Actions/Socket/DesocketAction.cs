/*
 * Clears a Socket's contents when this action is performed. This happens only on the peer that
 * holds multiplayer authority over this node; any other peer logs a warning and leaves the socket
 * untouched.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.InteractionAreas;

namespace Syvelio.Authoring.Actions.Socket;

/// <summary>
/// An action that de-sockets the given socket.
/// </summary>
[GlobalClass]
public partial class DesocketAction : SyvelioAction
{
    [Export] private Interaction.InteractionAreas.Socket _socket;
    
    public override void _Ready()
    {
        base._Ready();
        
        AssertionExceptionCustom.AssertNotNull(this, _socket);
    }

    public override void Perform()
    {
        if (IsMultiplayerAuthority())
        {
            // Perform has no null guard because _Ready already checked the inspector-assigned
            // _socket.
            _socket.ServerDesocketInteractable();
        }
        else
        {
            Log.Write("A DesocketAction was performed in a client-side context. De-socketing should only happen " +
                      "in server code. Ignoring.", LogLevel.Warning, LogContext.None, true);
        }
    }
}
