using Godot;

namespace Syvelio.Interaction.Tooltips;

/// <summary>
/// Describes a tooltip (bubble hovering above hand often, with a text and an optional image)
/// </summary>
public interface ITooltipData {
    /// <summary>
    /// OptionalTexture may be null when the tooltip has text only.
    /// </summary>
    string Message { get; }
    Texture2D OptionalTexture { get; }
}
