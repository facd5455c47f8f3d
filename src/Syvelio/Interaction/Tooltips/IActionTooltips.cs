namespace Syvelio.Interaction.Tooltips;

/// <summary>
/// A simple binding the desired tooltips in a given context are bound to an interaction driver. 
/// </summary>
public interface IActionTooltips {
    /// <summary>
    /// One tooltip per input: the PC primary action, the Q key, and the Escape key.
    /// </summary>
    ITooltipData PcPrimaryInteraction { get; }
    ITooltipData PcQKey { get; }
    ITooltipData PcEscapeKey { get;  }
}
