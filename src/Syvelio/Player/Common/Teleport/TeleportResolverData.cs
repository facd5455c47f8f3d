using System;
using Godot;
using Godot.Collections;

namespace Syvelio.Player.Common.Teleport;

/// <summary>
/// After resolving teleport, this is the data that is returned.
/// It contains the points that the player will teleport between and the position on navmesh that player will land on.
/// </summary>
public class TeleportResolverData
{
    public Array<Vector3> Points { get; }
    public Vector3 TargetPoint
    {
        get
        {
            // Last point of the path; the constructors guarantee at least one point, so this index
            // is always valid.
            return Points[^1];
        }
    }
    public bool IsValid { get; set; }
    public string Message { get; set; }

    public TeleportResolverData(Array<Vector3> points, bool isValid, string message = null)
    {
        // Null or empty paths are rejected so TargetPoint can always read a last element.
        if (points == null || points.Count < 1)
        {
            throw new ArgumentException("Teleport data must contain at least one point.");
        }
        Points = points;
        IsValid = isValid;
        Message = message;
    }
    
    public TeleportResolverData()
    {
        // Two zero points keep TargetPoint readable on invalid results.
        Points = [Vector3.Zero, Vector3.Zero];
        IsValid = false;
        Message = null;
    }

    /// <summary>
    /// Returns a new instance on each access, so callers can change one without affecting others.
    /// </summary>
    public static TeleportResolverData InvalidTeleport => new();
}
