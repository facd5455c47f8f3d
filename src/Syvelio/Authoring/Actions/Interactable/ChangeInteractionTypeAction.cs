/*
 * Switches the referenced Interactable to one of four interaction kinds when the action is
 * performed. The kind is picked in the editor from an enum list and stored as an index.
 */
namespace Syvelio.Authoring.Actions.Interactable;

using System;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions;

/// <summary>
/// Changes the interactable's interaction type
/// </summary>
[GlobalClass]
public partial class ChangeInteractionTypeAction : SyvelioAction
{
    [Export]
    private Interactable _interactable;
    
    /// <summary>
    /// The index follows the order of these names: 0 Grab, 1 Button, 2 HingeDrive, 3 LinearDrive.
    /// The switch cases in Perform rely on that same order, so reordering one without the other
    /// selects the wrong interaction.
    /// </summary>
    [Export(PropertyHint.Enum, nameof(GrabInteraction) + "," + 
                               nameof(ButtonInteraction) + "," + 
                               nameof(HingeDriveInteraction) + "," + 
                               nameof(LinearDriveInteraction))]
    private int _interactionType;

    public override void _Ready()
    {
        base._Ready();
        this.AssertNotNull(_interactable);
    }

    public override void Perform()
    {
        // Any index outside 0 to 3 matches no case, so nothing changes.
        switch (_interactionType)
        {
            case 0:
                _interactable.TryChangeInteraction<GrabInteraction>();
                break;
            
            case 1:
                _interactable.TryChangeInteraction<ButtonInteraction>();
                break;
            
            case 2:
                _interactable.TryChangeInteraction<HingeDriveInteraction>();
                break;
            
            case 3:
                _interactable.TryChangeInteraction<LinearDriveInteraction>();
                break;
        }
    }
}
