using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Foundation.Observability;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Interactable;

[GlobalClass]
public partial class StopInteractionAction : SyvelioAction
{
    /// <summary>
    /// Interactable you want to stop the interaction on.
    /// </summary>
    [Export] private Interaction.Common.Interactable _interactable;

    public override void _Ready()
    {
        base._Ready();
        
        // This is checked once at ready, because Perform calls _interactable without a null check.
        AssertionExceptionCustom.AssertNotNull(this, _interactable);
    }

    /// <summary>
    /// Call this whenever you want to perform the StopInteractionAction.
    /// </summary>
    public override void Perform()
    {
        // Stopping works only on the server. Non-authority peers skip the call and log a warning.
        if (IsMultiplayerAuthority())
        {
            _interactable.ServerStopInteraction();
        }
        else
        {
            Log.Write("Tried to perform a StopInteractionAction in a client-side context, but it only works server-side.", LogLevel.Warning, LogContext.None, true);
        }
    }
}
