using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;

namespace Syvelio.Authoring.Actions.Socket;

/// <summary>
/// An action that sets the socketed Interactable's enabled state to whatever we specify in the inspector.
/// </summary>
[GlobalClass]
public partial class SetSocketedInteractableEnabledAction : SyvelioAction
{
    [Export] private Interaction.InteractionAreas.Socket _socket;
    
    /// <summary>
    /// Should the socketed Interactable be enabled?
    /// </summary>
    [Export] private bool _shouldBeEnabled;
    
    public override void _Ready()
    {
        base._Ready();
        
        AssertionExceptionCustom.AssertNotNull(this, _socket);
    }

    public override void Perform()
    {
        // The null-conditional makes this a no-op when nothing is socketed. It runs on any peer,
        // with no multiplayer authority check.
        _socket.ServerSocketedInteractable?.SetEnabled(_shouldBeEnabled);
    }
}
