using Godot;
using Syvelio.Interaction.Common;

namespace Syvelio.Interaction.Drivers.Kit;

/// <summary>
/// Detects whether a held interactable has been freed or reassigned to a different interactor.
/// A positive starting-values prediction coefficient keeps the carry alive.
/// </summary>
public static class CarryPredictionGuard
{
    /// <summary>
    /// Returns true when held is null or freed. Returns false when held has a positive coefficient,
    /// even if another interactor owns it.
    /// </summary>
    public static bool IsCarryLost(Interactable? held, RemoteInteractor interactor)
    {
        if (held == null || !GodotObject.IsInstanceValid(held))
        {
            return true;
        }
        if (held.StartingValuesPredictionCoefficient > 0f)
        {
            return false;
        }
        // A held item with no interactor does not count as lost.
        return held.Interactor != null && held.Interactor != interactor;
    }
}
