/*
 * De-sockets an interactable from the socket holding it, but only on the peer with multiplayer
 * authority; any other peer just logs a warning. `_Ready` checks that the interactable is set, so
 * `Perform` can use it directly.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Foundation.Observability;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Interactable;

[GlobalClass]
public partial class DesocketInteractableAction : SyvelioAction
{
    /// <summary>
    /// Interactable you want to make de-socket.
    /// </summary>
    [Export] private Interaction.Common.Interactable _interactable;

    public override void _Ready()
    {
        base._Ready();
        
        AssertionExceptionCustom.AssertNotNull(this, _interactable);
    }

    /// <summary>
    /// Call this whenever you want to perform the DesocketInteractableAction.
    /// </summary>
    public override void Perform()
    {
        if (IsMultiplayerAuthority())
        {
            // If the interactable's constraint is not a `Socket`, or there is none, nothing
            // happens and nothing is logged.
            if (_interactable.Constraint is Interaction.InteractionAreas.Socket socket)
            {
                socket.ServerDesocketInteractable();
            }
        }
        else
        {
            Log.Write("A DesocketInteractableAction was performed in a client-side context. De-socketing should only happen in server code. Ignoring.", LogLevel.Warning, LogContext.None, true);
        }
    }
}
