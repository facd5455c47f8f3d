/*
 * Keeps this node floating in front of the current camera at a set distance, turned to face it.
 * Each frame it does nothing while the node is inside the allowed angle, height band and distance
 * band. Otherwise it smooth-damps toward a point ahead of the camera, clamps the height and turns
 * toward the camera. The camera comes from the viewport on ready and can be replaced through
 * SetMainCamera. ForceMoveInFrontOfViewInstantly does the same placement without smoothing.
 */
using Godot;
using Syvelio.Utilities;

namespace Syvelio.Lobby
{
    public partial class MoveInFrontOfView : Node3D
    {
        [Export]
        private float _maxLookAwayAngle = 45.0f;
        [Export]
        private float _smoothTime = 0.5f;
        [Export]
        private float _distanceFromCamera = 1.75f;
        private Camera3D _mainCamera;
        [Export]
        private float _smoothingDistanceThreshold = 0.1f;
        private Vector3 _targetOffset;
        /// <summary>
        /// Damping velocity that SmoothDampVector3 updates by ref and carries from frame to frame.
        /// </summary>
        private Vector3 _velocity;
        [Export]
        private float _yOffset;
        [Export]
        private bool _lockYAxisRotation = true;
        [Export]
        private float _maxLockedYPositionHeight = 1.5f;
        [Export]
        private float _minLockedYPositionHeight = 1.05f;
        [Export]
        private bool _useModelFront;

        public override void _Ready()
        {
            _mainCamera = GetViewport().GetCamera3D();
        }

        public override void _Process(double delta)
        {
            // The defaults give a dead zone of distances from 1.65 to 1.85 (1.75 ± 0.1), a
            // look-away angle of at most 45 degrees and heights from 1.05 to 1.5. Leaving any of
            // these bands, or having no valid camera, starts movement; a missing camera returns
            // early.
            if (_mainCamera == null
                || !IsInstanceValid(_mainCamera)
                || (ComputeLookAwayAngle(_mainCamera.GlobalTransform) <= _maxLookAwayAngle
                    && _maxLockedYPositionHeight >= Transform.Origin.Y && Transform.Origin.Y >= _minLockedYPositionHeight
                    && (_mainCamera.GlobalTransform.Origin.DistanceTo(Transform.Origin) - _smoothingDistanceThreshold) <= _distanceFromCamera
                    && _mainCamera.GlobalTransform.Origin.DistanceTo(Transform.Origin) >= _distanceFromCamera - _smoothingDistanceThreshold))
            {
                return;
            }

            _targetOffset = ComputeDesiredCenteredOffset(_mainCamera.GlobalTransform);
            var currentTransform = GetGlobalTransform();

            currentTransform.Origin = Math.SmoothDampVector3(currentTransform.Origin, _mainCamera.GlobalTransform.Origin + _targetOffset,
                ref _velocity, _smoothTime, (float)delta);

            // Height is clamped after smoothing, so a node pinned at 1.5 or 1.05 by default can
            // still slide sideways.
            if (currentTransform.Origin.Y > _maxLockedYPositionHeight)
            {
                currentTransform.Origin.Y = _maxLockedYPositionHeight;
            }
            else if (currentTransform.Origin.Y < _minLockedYPositionHeight)
            {
                currentTransform.Origin.Y = _minLockedYPositionHeight;
            }

            // With _useModelFront set, LookingAt points the node's +Z at the camera instead of its
            // -Z.
            GlobalTransform = currentTransform.LookingAt(_mainCamera.GetGlobalPosition(), Vector3.Up, _useModelFront);
        }

        private Vector3 ComputeDesiredCenteredOffset(Transform3D cameraTransform)
        {
            // The camera's forward is its -Z axis. Its vertical part is replaced by _yOffset
            // before normalizing, so pitch is ignored: forward (0, -0.7, -0.7) with _yOffset 0
            // becomes (0, 0, -1), giving an offset of 1.75 ahead at the default distance.
            var facingDirection = -cameraTransform.Basis.Z;

            facingDirection.Y = _yOffset;

            return facingDirection.Normalized() * _distanceFromCamera;
        }

        private float ComputeLookAwayAngle(Transform3D cameraTransform)
        {
            var myTransform = GetGlobalTransform();
            var directionFromSelfToCamera = cameraTransform.Origin - myTransform.Origin;

            // Returns the absolute angle in degrees between the camera's forward and the vector
            // from this node to the camera, measured about the up axis.
            return Mathf.Abs(Mathf.RadToDeg(-cameraTransform.Basis.Z.SignedAngleTo(directionFromSelfToCamera, Vector3.Up)));
        }

        public void SetMainCamera(Camera3D camera)
        {
            _mainCamera = camera;
        }

        public void ForceMoveInFrontOfViewInstantly()
        {
            if (_mainCamera == null
                || !IsInstanceValid(_mainCamera))
            {
                return;
            }

            _targetOffset = ComputeDesiredCenteredOffset(_mainCamera.GlobalTransform);
            var currentTransform = GetGlobalTransform();

            currentTransform.Origin = _mainCamera.GlobalTransform.Origin + _targetOffset;

            if (currentTransform.Origin.Y > _maxLockedYPositionHeight)
            {
                currentTransform.Origin.Y = _maxLockedYPositionHeight;
            }
            else if (currentTransform.Origin.Y < _minLockedYPositionHeight)
            {
                currentTransform.Origin.Y = _minLockedYPositionHeight;
            }

            GlobalTransform = currentTransform.LookingAt(_mainCamera.GetGlobalPosition(), Vector3.Up, _useModelFront);
        }
    }
}
