using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;

namespace Syvelio.Authoring.Actions.ProximityArea3D;

/// <summary>
/// An action that enables or disables a player proximity area, allowing or disallowing certain interactions with an
/// Interactable.
/// </summary>
[GlobalClass]
public partial class EnableDisablePlayerProximityAreaAction : SyvelioAction
{
    [Export] private PlayerProximityArea _playerProximityArea;
    [Export] private bool _enabled;
    
    public override void _Ready()
    {
        base._Ready();
        
        AssertionExceptionCustom.AssertNotNull(this, _playerProximityArea);
        
    }

    public override void Perform()
    {
        // Assigns rather than toggles, so the area ends in the inspector-chosen state however
        // often this runs, on any peer.
        _playerProximityArea.Active = _enabled;
    }
}
