using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactors;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Physics;

namespace Syvelio.Interaction.Drivers.Kit;

/// <summary>
/// At-side anchor computation for a carried interactable on PC.
///
/// If the interactor finds an empty and valid socket for the held interactable, the socket's transform is used.
/// Otherwise the anchor is parked at the given local offset from the camera anchor. When the camera-to-anchor
/// segment hits geometry, the anchor slides along the camera-to-anchor axis so that it sits half the held
/// object's estimated size in front of the hit point.
/// </summary>
public static class AtSideAnchor
{
    public static Transform3D Compute(PcRayLocalInteractor interactor, Interactable? held,
        Node3D cameraAnchor, Transform3D atSideOffset, float heldEstimatedSize)
    {
        // A socket that is free and valid overrides the at-side placement entirely, and no ray
        // probe is made.
        if (interactor.TryGetEmptyAndValidSocket(held, out var validSocket, out _))
        {
            return validSocket!.GlobalTransform;
        }

        // The offset is applied in camera-anchor space, so the parked position turns with the
        // camera.
        var atSideAnchor = cameraAnchor.GlobalTransform * atSideOffset;

        var cameraPosition = cameraAnchor.GlobalPosition;
        var anchorVector = atSideAnchor.Origin - cameraPosition;
        var distance = anchorVector.Length();
        // Below this distance the direction cannot be normalized, so the unprobed anchor is
        // returned.
        if (distance < 1e-6f)
        {
            return atSideAnchor;
        }

        var probeQuery = PhysicsRayQueryParameters3D.Create(cameraPosition, atSideAnchor.Origin);
        // Areas block the ray too, not only physics bodies.
        probeQuery.CollideWithAreas = true;
        probeQuery.CollisionMask = Layers.GrabPlacementSurface | Layers.LocomotionBlocker | Layers.LocomotionTarget;
        var hit = cameraAnchor.GetWorld3D().DirectSpaceState.IntersectRay(probeQuery);
        if (hit.Count == 0)
        {
            return atSideAnchor;
        }

        var hitPosition = (Vector3)hit["position"];
        var anchorHalfDepth = heldEstimatedSize * 0.5f;
        const float minimumDistanceFromCamera = 0f;
        // For example, a hit 2.0 from the camera with a held size of 0.6 places the anchor at 1.7.
        // The clamp stops oversized objects from producing a negative distance.
        var clampedDistance = Mathf.Max(minimumDistanceFromCamera,
            (hitPosition - cameraPosition).Length() - anchorHalfDepth);
        var constrained = atSideAnchor;
        // Only the origin moves, along the camera-to-anchor direction. The rotation of the at-side
        // anchor is kept.
        constrained.Origin = cameraPosition + (anchorVector / distance) * clampedDistance;
        return constrained;
    }
}
