using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactors;

namespace Syvelio.Interaction.Drivers.Kit;

/// <summary>
/// Where a grabbed or spawned object should be placed: on a surface under the
/// cursor if there is one, otherwise a size-dependent distance in front of the
/// camera anchor.
/// </summary>
public static class PlacementTarget
{
    /// <summary>
    /// The same distance both limits the surface search and sets the fallback offset.
    /// </summary>
    public static Transform3D Compute(PcRayLocalInteractor interactor, Node3D cameraAnchor, Interactable held)
    {
        float distance = ComputeDistanceForSize(held.EstimatedSize);
        if (interactor.TryGetSurfaceUnderCursor(distance, out var surfaceHit))
        {
            // Lift by half the object's estimated size so it rests on the surface,
            // and take the camera anchor's basis for its orientation.
            var pose = surfaceHit.TranslatedLocal(Vector3.Up * held.EstimatedSize * 0.5f);
            // Only the rotation is taken; the lifted surface position is kept.
            pose.Basis = cameraAnchor.GlobalTransform.Basis;
            return pose;
        }
        // No surface: place it straight ahead along the anchor's -Z axis.
        var fallback = cameraAnchor.GlobalTransform;
        return fallback.TranslatedLocal(new Vector3(0f, 0f, -distance));
    }

    /// <summary>
    /// Example: size 0.25 gives 0.5 + 0.5 = 1.0 units.
    /// </summary>
    public static float ComputeDistanceForSize(float size) => 0.5f + size * 2f;
}
