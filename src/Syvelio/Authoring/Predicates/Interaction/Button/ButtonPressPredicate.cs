/*
 * Predicate that holds when a button's pressed state matches the wanted state.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Authoring.Predicates.Interaction.Button;

[GlobalClass]
public partial class ButtonPressPredicate : SyvelioPredicate
{
    [Export] private ButtonInteraction _button;
    [Export] private bool _shouldBeDepressed;

    public override void _Ready()
    {
        base._Ready();
        // Catches an unassigned button at ready time, before Evaluate reads it.
        AssertionExceptionCustom.AssertNotNull(this, _button);
    }

    public override bool Evaluate()
    {
        // With _shouldBeDepressed false, this is true only while the button is released.
        return _shouldBeDepressed == _button.Depressed;
    }
}
