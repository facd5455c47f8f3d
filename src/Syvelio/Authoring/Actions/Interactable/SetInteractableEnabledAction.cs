using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Interactable;

[GlobalClass]
public partial class SetInteractableEnabledAction : SyvelioAction
{
    /// <summary>
    /// Interactable you want to enable or disable.
    /// </summary>
    [Export] private Interaction.Common.Interactable _interactable;
    /// <summary>
    /// Whether the component should be enabled or disabled.
    /// </summary>
    [Export] private bool _shouldBeEnabled;

    public override void _Ready()
    {
        base._Ready();
        
        // Perform uses _interactable without a null check, so a missing assignment is caught here
        // instead.
        AssertionExceptionCustom.AssertNotNull(this, _interactable);
    }

    /// <summary>
    /// Call this whenever you want to perform the SetInteractableEnabledAction.
    /// <br/>
    /// This can be called in both client and server contexts.
    /// </summary>
    public override void Perform()
    {
        // There is no authority check, so this runs on whichever peer calls Perform.
        _interactable.SetEnabled(_shouldBeEnabled);
    }
}
