namespace Syvelio.Interaction.Tooltips;

/// <summary>
/// Components that are context aware of input tooltips implement this. That is, they know what the starting set of
/// tooltips should be for a given context. These tooltips may get changed mid-way, only in a scenario when the context itself
/// changes.
/// </summary>
/// <remarks>
/// For example, if the player starts the session when already holding an item in their hand, the appropriate starting tooltips
/// for that item should be the `Release` mode. However, this interaction can change on the fly if the user somehow detaches the
/// item from their hand with a gesture or a 3rd part.
/// </remarks>
public interface IActionTooltipsProvider {
    /// <summary>
    /// The starting set of tooltips for this context.
    /// </summary>
    IActionTooltips DesiredTooltips { get; }
}
