using Godot;

namespace Syvelio.Player.PC
{
    /// <summary>
    /// Data structure containing the state of keys related to movement.
    /// </summary>
    /// <param name="IsMoveRightPressed">Move right.</param>
    /// <param name="IsMoveLeftPressed">Move left.</param>
    /// <param name="IsMoveUpPressed">Move upward.</param>
    /// <param name="IsMoveDownPressed">Move downward.</param>
    /// <param name="IsMoveForwardPressed">Move forward along the camera's facing.</param>
    /// <param name="IsMoveBackwardPressed">Move backward along the camera's facing.</param>
    /// <param name="IsSprintKeyPressed">Whether the sprint modifier is held this frame.</param>
    /// <param name="SprintSpeedMultiplier">Multiplier applied to the desired translation when sprint is held.</param>
    /// <param name="MouseDeltaMovement">Latest mouse movement this frame.</param>
    public record struct MovementInput(
        bool IsMoveRightPressed,
        bool IsMoveLeftPressed,
        bool IsMoveUpPressed,
        bool IsMoveDownPressed,
        bool IsMoveForwardPressed,
        bool IsMoveBackwardPressed,
        bool IsSprintKeyPressed,
        float SprintSpeedMultiplier,
        Vector2 MouseDeltaMovement);
}
