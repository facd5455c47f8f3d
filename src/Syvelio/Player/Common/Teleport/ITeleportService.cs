using System;
using System.Threading.Tasks;
using Godot;

namespace Syvelio.Player.Common.Teleport;

/// <summary>
/// It is used to define a time to get more accurate end position of teleport based on collision.
/// </summary>
public interface ITeleportService
{
    /// <summary>
    /// Event that triggered after the teleport has been evaluated.
    /// </summary>
    event TeleportEventHandler OnValid;

    /// <summary>
    /// Raised when a constraint is added or removed, so listeners can follow the active set of
    /// constraints.
    /// </summary>
    event TeleportConstraintAddedEventHandler OnTeleportConstraintAdded;
    event TeleportConstraintRemovedEventHandler OnTeleportConstraintRemoved;

    /// <summary>
    /// Starts teleport flow and generated position for movement per player.
    /// Resets if already started by another caller.
    /// </summary>
    /// <param name="caller">The object triggering to start teleportation. If already was started == ignore</param>
    /// <returns>whether start was successful or not, true if is the owner of transformation is found.</returns>
    bool Start(object caller);

    /// <summary>
    /// Ends or previews teleport flow, depending on the validity.
    /// if valid player's position will be changed and if invalid showing/hiding a visual indicator.
    /// </summary>
    /// <param name="caller">The object triggering teleport. It doesn't do much.</param>
    /// <param name="to">The final position to teleport to.</param>
    /// <param name="isValid">True if the final position being teleported is safe.</param>
    /// <param name="noOffset">Does it have player height offset to it.</param>
    /// <param name="isTeleportPlayerControllerInvoked">Is it set by playerController teleport.</param>
    /// <exception cref="InvalidOperationException">
    /// If the teleport finish has been called before starting
    /// </exception>
    void Finish(object caller, Vector3 to, bool isValid = true, bool noOffset = false,
        bool isTeleportPlayerControllerInvoked = false);

    /// <summary>
    /// It is used to adding useful constraints that can alter teleport logic.
    /// For instance, whether things should interrupting or not.
    /// </summary>
    /// <param name="teleportConstraint"></param>
    void AddTeleportConstraint(ITeleportConstraint teleportConstraint);

    /// <summary>
    /// Removes the things that are used for constraints. As they might not be valid.
    /// This is usually used for clean up
    /// </summary>
    /// <param name="teleportConstraint"></param>
    void RemoveTeleportConstraint(ITeleportConstraint teleportConstraint);

    /// <summary>
    /// Moves the player right away, without the Start/Finish flow. It is awaitable because it can
    /// fade before moving when fadeBeforeMovingThePlayer is true.
    /// </summary>
    Task TeleportPlayer(Vector3 globalPosition, Vector3 globalRotation, bool fadeBeforeMovingThePlayer = false, bool noOffset = false);
}

/// <summary>
/// Used for signals
/// </summary>
/// <param name="to"></param>
public delegate void TeleportEventHandler(Vector3 to, bool noOffset);

/// <summary>
/// Handlers receive the same constraint instance that was passed to AddTeleportConstraint.
/// </summary>
public delegate void TeleportConstraintAddedEventHandler(ITeleportConstraint teleportConstraint);

public delegate void TeleportConstraintRemovedEventHandler(ITeleportConstraint teleportConstraint);
