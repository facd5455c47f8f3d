#nullable enable 
using Godot;

namespace Syvelio.Player.Common.Teleport;

/// <summary>
/// This class is used to compute the path of the teleport.
/// The resolver should be attached to the teleport handler node.
/// </summary>
public abstract class BaseTeleportResolver
{
    /// <summary>
    /// Implementations return a path whose last point is the landing target, or an invalid result.
    /// </summary>
    public abstract TeleportResolverData Resolve(Vector3 fromPosition, Vector3 fromDirection);
}
