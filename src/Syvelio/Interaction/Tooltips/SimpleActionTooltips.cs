namespace Syvelio.Interaction.Tooltips;

/// <summary>
/// A tooltips provider that always provides the same tooltips. You can use this
/// if you're so inclined, although InteractableActionTooltips is probably what
/// you're looking for.
/// </summary>
/// <param name="PcPrimaryInteraction">
/// The primary interaction tooltip, as shown on PC.
/// </param>
/// <param name="PcQKey">
/// The optional tooltip to show for the Q key, as shown on PC.
/// </param>
/// <param name="PcEscapeKey">
/// The optional tooltip to show for the Escape key, as shown on PC.
/// </param>
public record SimpleActionTooltips(
    ITooltipData PcPrimaryInteraction,
    ITooltipData PcQKey,
    ITooltipData PcEscapeKey
) : IActionTooltips;
