using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;

namespace Syvelio.Authoring.Actions.Socket;

/// <summary>
/// An action that sets the given Socket's Enabled state to whatever we specify in the inspector.
/// </summary>
[GlobalClass]
public partial class SetSocketEnabledAction : SyvelioAction
{
    [Export] private Interaction.InteractionAreas.Socket _socket;

    /// <summary>
    /// Should the Socket be enabled?
    /// </summary>
    [Export] private bool _shouldBeEnabled;
    
    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _socket);
    }

    public override void Perform()
    {
        // Assigns rather than toggles, so performing the action repeatedly leaves the socket in
        // the same state.
        _socket.Enabled = _shouldBeEnabled;
    }
}
