using Godot;

namespace Syvelio.Interaction.Tooltips;

/// <summary>
/// A resource, which can implement TooltipData
/// </summary>
[GlobalClass]
public partial class TooltipResource : Resource, ITooltipData
{
    #region ITooltipData implementation

    /// <summary>
    /// Holds the untranslated text or key; Message runs it through Tr on each read, and a null
    /// message stays null.
    /// </summary>
    [Export]
    private string _message;

    /// <summary>
    /// The translated message. This property will automatically translate the
    /// message text when it is accessed.
    /// </summary>
    public string Message => _message == null ? null : Tr(_message);

    /// <inheritdoc/>
    [Export]
    public Texture2D OptionalTexture { get; set; }

    #endregion
}
