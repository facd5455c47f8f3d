/*
 * Combines two tooltip sets so that each key's tooltip comes from Primary when it has one,
 * otherwise from Fallback.
 */
namespace Syvelio.Interaction.Tooltips;

public record struct ActionTooltipsWithFallback(IActionTooltips? Primary, IActionTooltips? Fallback) : IActionTooltips
{
    
    /// <summary>
    /// Null when neither side supplies one.
    /// </summary>
    public readonly ITooltipData? PcPrimaryInteraction => Primary?.PcPrimaryInteraction ?? Fallback?.PcPrimaryInteraction;


    public readonly ITooltipData? PcQKey => Primary?.PcQKey ?? Fallback?.PcQKey;


    public readonly ITooltipData? PcEscapeKey => Primary?.PcEscapeKey ?? Fallback?.PcEscapeKey;
}
