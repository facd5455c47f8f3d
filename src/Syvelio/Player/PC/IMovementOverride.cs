using Godot;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Player.PC;

/// <summary>
/// The active override, set through ILocalPlayerService.CurrentMovementOverride, takes over
/// movement. The Added and Removed callbacks tell it when it becomes or stops being the active one.
/// </summary>
public interface IMovementOverride
{
    /// <summary>
    /// Called when escape key was pressed.
    /// </summary>
    /// <returns>true if the movement override should eat the event and not open pause menu, otherwise false.</returns>
    bool HandleEscape();
    /// <summary>
    /// Called per frame. delta is the frame time in seconds, so scale speeds by it.
    /// </summary>
    void PerformMovement(Node3D nodeToMove, Node3D nodeToRotate, double delta, MovementInput input);
    /// <summary>
    /// May be null when the override has no tooltips of its own.
    /// </summary>
    IActionTooltips OptionalActionTooltips { get; }
    void OnMovementOverrideRemoved();
    void OnMovementOverrideAdded();
}
