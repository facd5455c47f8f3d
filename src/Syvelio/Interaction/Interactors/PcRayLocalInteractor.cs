using System.Collections.Generic;
using System.Linq;
using Godot;
using Godot.Collections;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Physics;

namespace Syvelio.Interaction.Interactors;

[GlobalClass]
public partial class PcRayLocalInteractor : LocalInteractor
{
    /// <summary>
    /// This is the ray length in world units, and it is also the reach used for UI occlusion.
    /// </summary>
    public const int RayLength = 3;

    private Transform3D? _injectedInteractorTransform;

    public override Transform3D GetInteractorGlobalTransform()
    {
        // An injected transform takes over from the node's own one for every ray, until null is
        // injected again.
        return _injectedInteractorTransform ?? GlobalTransform;
    }

    public void InjectInteractorTransform(Transform3D? injectedInteractorTransform)
    {
        _injectedInteractorTransform = injectedInteractorTransform;
    }

    public override bool TryGetInteractable(out Interactable? interactable, out Vector3 hitPosition)
    {
        var found = TryIntersectRay<Interactable>(
            BuildQuery(collisionMask: Layers.Interactable, RayLength),
            (candidate, _) => candidate.Enabled,
            out var result);

        // The collider cast cannot fail here, because TryIntersectRay only returns true when the
        // collider is an Interactable.
        interactable = found ? (Interactable)result!["collider"].AsGodotObject() : null;
        hitPosition = found ? result!["position"].AsVector3() : Vector3.Zero;

        // A UI hit at the same distance does not block; only a strictly closer one does.
        if (found && IsOccludedByCloserUi(hitPosition))
        {
            interactable = null;
            hitPosition = Vector3.Zero;
            return false;
        }

        return found;
    }

    /// <summary>
    /// Suppress a 3D interactable hit if another ray (up to this interactor's reach) lands on a closer
    /// UI collider.
    /// </summary>
    private bool IsOccludedByCloserUi(Vector3 interactableHit)
    {
        var uiQuery = BuildQuery(collisionMask: Layers.UI | Layers.Pointable, RayLength);
        // Areas are excluded so that only UI bodies can block, not trigger volumes on those
        // layers.
        uiQuery.CollideWithAreas = false;

        var uiResult = GetWorld3D().DirectSpaceState.IntersectRay(uiQuery);
        if (uiResult.Count == 0)
        {
            return false;
        }

        var origin = GetInteractorGlobalTransform().Origin;
        var uiHit = uiResult["position"].AsVector3();
        return origin.DistanceTo(uiHit) < origin.DistanceTo(interactableHit);
    }

    public bool TryGetEmptyAndValidSocket(Interactable interactable, out Socket socket, out Vector3 hitPosition)
    {
        // A socket matches when it shares at least one group with the interactable; empty socket
        // groups never match.
        var interactableGroups = interactable.GetGroups();
        var found = TryIntersectRay<Socket>(
            BuildQuery(collisionMask: Layers.SocketableArea, RayLength),
            (candidate, _) => candidate.Enabled
                && !candidate.HasSocketedInteractable
                && candidate.Active
                && candidate.GetGroups().Intersect(interactableGroups).Any(),
            out var result);

        socket = found ? (Socket)result!["collider"].AsGodotObject() : null;
        hitPosition = found ? result!["position"].AsVector3() : Vector3.Zero;
        return found;
    }

    /// <summary>
    /// Casts the cursor ray from this interactor and returns the first world surface
    /// with a basis whose Y axis is the surface normal.
    /// </summary>
    public bool TryGetSurfaceUnderCursor(float rayLength, out Transform3D hit)
    {
        var query = BuildQuery(
            collisionMask: Layers.GrabPlacementSurface | Layers.LocomotionBlocker | Layers.LocomotionTarget,
            rayLength);

        // Every node type is accepted, so the first collider hit is the one returned.
        if (!TryIntersectRay<Node>(query, (_, _) => true, out var result))
        {
            hit = default;
            return false;
        }

        var position = (Vector3) result!["position"];
        var normal = (Vector3) result!["normal"];

        // Up = surface normal, with X/Z picked perpendicular to it; the helper axis
        // avoids degeneracy when the normal is parallel to Up.
        var helper = Mathf.Abs(normal.Dot(Vector3.Up)) > 0.99f ? Vector3.Right : Vector3.Up;
        // Example: with a normal equal to Up, the helper is Right and Up×Right gives -Z, so zAxis
        // = -Z×Up = +X.
        var xAxis = normal.Cross(helper).Normalized();
        var zAxis = xAxis.Cross(normal).Normalized();

        hit = new Transform3D(new Basis(xAxis, normal, zAxis), position);
        return true;
    }

    /// <summary>
    /// Builds the ray parameters from this interactor's world transform, using -Z as forward.
    /// </summary>
    private PhysicsRayQueryParameters3D BuildQuery(uint collisionMask, float rayLength)
    {
        var transform = GetInteractorGlobalTransform();
        var from = transform.Origin;
        // The Basis.Z column is the local +Z axis in world space, so its negation points forward;
        // it is not normalized, so a scaled transform stretches the ray.
        var to = from + transform.Basis.Z * -rayLength;
        var query = PhysicsRayQueryParameters3D.Create(from, to);
        query.CollideWithAreas = true;
        query.CollisionMask = collisionMask;
        return query;
    }

    /// <summary>
    /// Raycasts and drops colliders of type <typeparamref name="T"/> that fail <paramref name="onCandidate"/>,
    /// re-casting until something accepted is found or nothing more is hit.
    /// A hit whose collider is not a <typeparamref name="T"/> ends the scan without a result.
    /// </summary>
    private bool TryIntersectRay<T>(
        PhysicsRayQueryParameters3D query,
        System.Func<T, Dictionary, bool> onCandidate,
        out Dictionary? result) where T : GodotObject
    {
        var excluded = new Godot.Collections.Array<Rid>();
        var spaceState = GetWorld3D().DirectSpaceState;

        while (true)
        {
            result = spaceState.IntersectRay(query);
            if (result.Count == 0)
            {
                return false;
            }

            // A non-T collider ends the scan instead of being excluded, so a blocking body of
            // another type hides anything behind it.
            if (result["collider"].AsGodotObject() is not T candidate)
            {
                break;
            }

            if (onCandidate(candidate, result))
            {
                return true;
            }

            // Excluding the rejected collider's RID lets the next cast reach what lies behind it;
            // the loop ends once the ray hits nothing more.
            excluded.Add(result["rid"].AsRid());
            query.Exclude = excluded;
        }

        result = null;
        return false;
    }
}
