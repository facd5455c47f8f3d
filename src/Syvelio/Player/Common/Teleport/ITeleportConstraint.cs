namespace Syvelio.Player.Common.Teleport;

/// <summary>
/// Teleport constraints can be used to customize <see cref="ITeleportService"/> logic.
/// As teleport resolution will be done from an autoload singleton.
/// </summary>
public interface ITeleportConstraint
{
    /// <param name="teleportData">The teleport data that will get evaluated to define if the teleport will happen or not.</param>
    /// <returns>New teleport resolution data based on the constraint logic.</returns>
    TeleportResolverData Apply(TeleportResolverData teleportData);
}
