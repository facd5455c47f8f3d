namespace Syvelio.Authoring.Actions.Interactions.Button;

using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

/// <summary>
/// Sets whether the button's pressed or released, works the same as the user's interaction
/// </summary>
[GlobalClass]
public partial class SetButtonPressedAction : SyvelioAction
{
    [Export]
    private ButtonInteraction _button;
    
    [Export]
    private bool _shouldBePressed;

    public override void _Ready()
    {
        base._Ready();
        this.AssertNotNull(_button);
    }

    public override void Perform()
    {
        // Each run sets a fixed state rather than toggling, so repeated runs call the same method
        // again.
        if (_shouldBePressed)
        {
            _button.Press();
        }
        else
        {
            _button.Release();
        }
    }
}
