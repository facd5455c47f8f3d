using Godot;
using Syvelio.Interaction.Common;

namespace Syvelio.Interaction.Tooltips;

[GlobalClass]
public partial class InteractableActionTooltips : Node,
    IActionTooltips,
    IActionTooltipsProvider
{
    /// <summary>
    /// Any of these left unset in the editor stays null, and the properties below pass that null on
    /// unchanged.
    /// </summary>
    [Export]
    private TooltipResource _pcPrimaryInteraction;
    [Export]
    private TooltipResource _pcQKey;
    [Export]
    private TooltipResource _pcEscapeKey;

    /// <inheritdoc />
    public ITooltipData PcPrimaryInteraction => _pcPrimaryInteraction!;
    /// <inheritdoc />
    public ITooltipData PcQKey => _pcQKey!;
    /// <inheritdoc />
    public ITooltipData PcEscapeKey => _pcEscapeKey!;

    /// <inheritdoc />
    public IActionTooltips DesiredTooltips => this;

    // Uses _Ready instead of _EnterTree because I've seen some weird behavior
    // with `Interactable` not being in the scene tree yet.
    public override void _Ready() =>
        GetParent<Interactable>().HoveredActionTooltipsProvider = this;
}
