/*
 * Turns an interactable about a local hinge axis by progress times a maximum angle. Initialization
 * records the starting rotation. Each frame ApplyValues rebuilds the basis from that start
 * rotation and the interpolated progress, discarding predictions first when not predicting. Mouse
 * and hand deltas are forwarded to HingeDrive with the angle limit and axis, and
 * ComputeMouseEngagement reports drag sign and perpendicularity. The maximum angle is synchronised
 * alongside the base drive properties.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Synchronisation;
using System.Collections.Generic;

namespace Syvelio.Interaction.Interactions
{
    [GlobalClass]
    public partial class HingeDriveInteraction : DriveInteraction
    {
        // Export property fields
        [Export] private float _maxAngleDegrees = 90.0f;
        [Export] private Vector3 _rotationAxisLocal = Vector3.Up;

        private Quaternion _initialLocalRotation;

        private float MaxAngleRadians => Mathf.DegToRad(_maxAngleDegrees);

        public void SetMaxAngleDegrees(float degrees, bool scaleProgressToRetainAngle)
        {
            // Multiplying by old/new keeps the absolute angle fixed. At progress 0.5 with a 90°
            // maximum (45°), changing the maximum to 180 gives 0.5 × 90/180 = 0.25, which is still
            // 45°.
            if (scaleProgressToRetainAngle)
                ProgressPredictedOrServer *= _maxAngleDegrees / degrees;
            _maxAngleDegrees = degrees;
        }

        public override void InteractionInitialize(Interactable self)
        {
            base.InteractionInitialize(self);
            // The rotation is captured before progress is applied, so ApplyValues can rebuild from
            // the unrotated pose.
            _initialLocalRotation = self.Quaternion;
            self.Transform = self.Transform.RotatedLocal(_rotationAxisLocal, MaxAngleRadians * ProgressPredictedOrServer);
        }

        public (float hingeSign, bool isPerpendicular) ComputeMouseEngagement(Interactable self, Vector3 hitWorld, Vector3 cameraOrigin)
        {
            var axisWorld = (self.GlobalTransform.Basis * _rotationAxisLocal).Normalized();
            var rawLeverFromAxis = hitWorld - self.GlobalPosition;
            // Removing the component along the axis leaves only the arm perpendicular to the
            // hinge, the part a push can turn.
            var leverFromAxis = rawLeverFromAxis - rawLeverFromAxis.Project(axisWorld);
            var leverLength = leverFromAxis.Length();
            var rayToHit = hitWorld - cameraOrigin;
            var rayToHitLength = rayToHit.Length();
            // The grab counts as perpendicular when the arm or the view ray is degenerate, or when
            // the ray meets the axis at more than about 72.5° (cosine below 0.30).
            var isPerpendicular = leverLength < 1e-6f
                || rayToHitLength < 1e-6f
                || Mathf.Abs(rayToHit.Dot(axisWorld)) / rayToHitLength < 0.30f;

            var cameraLevel = cameraOrigin - self.GlobalPosition;
            cameraLevel -= cameraLevel.Project(axisWorld);
            var cameraLevelLength = cameraLevel.Length();
            var dot = leverLength > 1e-6f && cameraLevelLength > 1e-6f
                ? cameraLevel.Dot(leverFromAxis) / (leverLength * cameraLevelLength)
                : 0.0f;
            // The sign flips to -1 only when the camera, flattened onto the hinge plane, lies more
            // than 135° from the arm (cosine below -0.707), as when viewing a door from its far
            // side. Degenerate vectors give a dot of 0 and so +1.
            return (dot < -0.707f ? -1f : 1f, isPerpendicular);
        }

        public override void ApplyMouseDelta(Interactable self, RemoteInteractor interactor, Vector2 mouseDelta, MouseEngagementContext context)
        {
            HingeDrive.ApplyMouseDelta(self, interactor, mouseDelta, context, _maxAngleDegrees, _rotationAxisLocal);
        }

        public override void ApplyHandDelta(Interactable self, RemoteInteractor interactor, Transform3D previousHandPose, Transform3D currentHandPose)
        {
            // The hand path passes the limit in radians, whereas the mouse path passes degrees.
            HingeDrive.ApplyHandDelta(
                self,
                interactor,
                previousHandPose,
                currentHandPose,
                MaxAngleRadians,
                _rotationAxisLocal);
        }
        public override void ApplyValues(Interactable self, double delta)
        {
            if (!self.IsPredicting)
                ResetPredictedValues();

            var localRotation = new Quaternion(
                _rotationAxisLocal,
                MaxAngleRadians * GetInterpolatedProgress(self));

            // The basis is rebuilt from the stored start rotation rather than accumulated, so
            // frames never compound. `with` keeps the origin, but any scale in the basis is
            // dropped.
            self.Transform = self.Transform with
            {
                Basis = new Basis(_initialLocalRotation * localRotation)
            };
        }

        public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            foreach (var baseProperty in base.GetSynchronizableProperties())
                yield return baseProperty;
            yield return new SynchronizableProperty(PropertyName._maxAngleDegrees, false, this);
        }
    }
}
