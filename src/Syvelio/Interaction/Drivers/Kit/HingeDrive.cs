using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions;

namespace Syvelio.Interaction.Drivers.Kit;

/// <summary>
/// Stateless tick helpers that turn a per-tick drag delta into a ManipulateProgress
/// update (mouse and hand variants).
/// </summary>
public static class HingeDrive
{
    // Screen angle (degrees) swept per pixel of mouse motion during a mouse drag.
    private const float MouseDegreesPerPixel = 0.3f;

    /// <summary>
    /// Squared-length and zero-angle guards share this threshold; below it the drag direction or
    /// hand vector is too short to normalize or measure.
    /// </summary>
    private const float Epsilon = 1e-6f;

    /// <summary>
    /// Update ManipulateProgress from one frame of mouse-drag motion. Each pixel of
    /// drag along the handle's apparent on-screen direction turns it by a fixed
    /// amount (<see cref="MouseDegreesPerPixel"/>).
    /// </summary>
    public static void ApplyMouseDelta(Interactable self, RemoteInteractor interactor,
        Vector2 mouseDelta, MouseEngagementContext context, float maxAngleDegrees,
        Vector3 rotationAxisLocal)
    {
        // A zero range would divide by zero in the progress update below.
        if (Mathf.Abs(maxAngleDegrees) < Epsilon) return;

        Vector3 axisW = (self.GlobalTransform.Basis * rotationAxisLocal).Normalized();
        Basis camBasis = interactor.GlobalTransform.Basis;

        Vector3 apparentW;
        float scrollSign;

        if (context.IsEdgeOn)
        {
            // Hinge axis facing the camera: the drag direction is taken perpendicular
            // to both the axis and the view direction, signed by the context's
            // scroll sign.
            apparentW = axisW.Cross(camBasis.Z);
            scrollSign = context.ScrollSign;
        }
        else
        {
            // Normal drag: sweep the handle around the hinge in the direction
            // tangent to the grab-point-to-pivot vector.
            Vector3 rW = self.GlobalTransform * context.GrabLocalAtEngagement - self.GlobalPosition;
            // Removes the along-axis part so only the lever arm around the hinge remains; a grab
            // point on the axis leaves a zero vector and the move is skipped.
            rW -= rW.Project(axisW);
            apparentW = axisW.Cross(rW);
            scrollSign = 1f;
        }

        // Screen-space direction of the handle's motion; near zero when that motion points along
        // the view, so the drag is ignored.
        var apparent2D = new Vector2(apparentW.Dot(camBasis.X), apparentW.Dot(camBasis.Y));
        if (apparent2D.LengthSquared() < Epsilon) return;

        // Screen Y grows downward, so the delta's Y is negated to match the camera's up axis.
        // Example: 10 px along the handle gives 3 degrees, which is 0.033 progress at a 90-degree
        // range.
        float apparentPx = new Vector2(mouseDelta.X, -mouseDelta.Y)
                          .Dot(apparent2D.Normalized()) * scrollSign;
        interactor.ManipulateProgress = Mathf.Clamp(
            interactor.ManipulateProgress + apparentPx * MouseDegreesPerPixel / maxAngleDegrees,
            0f, 1f);
    }

    /// <summary>
    /// Update ManipulateProgress from one tick of VR hand motion: projects the hand's
    /// previous- and current-pose vectors onto the plane perpendicular to the
    /// rotation axis and measures the signed angle swept between them.
    /// </summary>
    public static void ApplyHandDelta(Interactable self, RemoteInteractor interactor,
        Transform3D previousHandPose, Transform3D currentHandPose, float maxAngleRadians,
        Vector3 rotationAxisLocal)
    {
        Vector3 pivotW = self.GlobalPosition;
        Vector3 axisW = (self.GlobalTransform.Basis * rotationAxisLocal).Normalized();

        Vector3 previousPerp = ProjectOntoPlane(previousHandPose.Origin - pivotW, axisW);
        Vector3 currentPerp = ProjectOntoPlane(currentHandPose.Origin - pivotW, axisW);
        // A hand on the axis has no defined angle around it.
        if (previousPerp.LengthSquared() < Epsilon || currentPerp.LengthSquared() < Epsilon) return;

        // Signed about the hinge axis, so motion back toward the start lowers progress.
        float deltaRad = previousPerp.SignedAngleTo(currentPerp, axisW);
        interactor.ManipulateProgress = Mathf.Clamp(
            interactor.ManipulateProgress + deltaRad / maxAngleRadians, 0f, 1f);
    }

    private static Vector3 ProjectOntoPlane(Vector3 v, Vector3 normal) => v - v.Project(normal);
}
