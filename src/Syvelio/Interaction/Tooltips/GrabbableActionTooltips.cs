/*
 * Holds tooltip resources set in the inspector for a grabbed object's keys and, when ready,
 * registers itself as the parent grab interaction's tooltip provider.
 */
using Godot;

namespace Syvelio.Interaction.Tooltips;

[GlobalClass]
public partial class GrabbableActionTooltips : Node, IActionTooltips, IActionTooltipsProvider
{
    #region IActionTooltip Implementation

    [Export]
    private TooltipResource? _pcPrimaryInteraction;

    public ITooltipData? PcPrimaryInteraction => this._pcPrimaryInteraction;

    [Export]
    private TooltipResource? _pcQKey;

    public ITooltipData? PcQKey => this._pcQKey;

    [Export]
    private TooltipResource? _pcEscapeKey;

    public ITooltipData? PcEscapeKey => this._pcEscapeKey;

    #endregion
    public IActionTooltips DesiredTooltips => this;

    public override void _Ready()
    {
        // The parent must be a GrabInteraction, because Godot's GetParent<T> cast throws
        // otherwise.
        this.GetParent<Interactions.GrabInteraction>()
            .GrabbedActionTooltipsProvider = this;
    }
}
