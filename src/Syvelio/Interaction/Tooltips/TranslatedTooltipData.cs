using Godot;

namespace Syvelio.Interaction.Tooltips;

/// <summary>
/// A type for TooltipData which forwards to TooltipResource, typically for the
/// purpose of translation. Primarily here for use with the SimpleActionTooltips
/// record.
/// </summary>
public record TranslatedTooltipData : ITooltipData
{
    private readonly string message;
    private readonly Texture2D optionalTexture;

    /// <inheritdoc/>
    public string Message => message;
    /// <inheritdoc/>
    public Texture2D OptionalTexture => optionalTexture;

    public TranslatedTooltipData(string messageOrKey, Texture2D? optionalTexture = null)
    {
        // Translated once here, so a later locale change is not picked up; TooltipResource instead
        // translates on every read.
        message = TranslationServer.Translate(messageOrKey);
        this.optionalTexture = optionalTexture!;
    }
}
