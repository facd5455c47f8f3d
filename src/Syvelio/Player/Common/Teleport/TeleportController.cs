/*
 * Draws a parabolic teleport arc from this node's forward direction and uses physics raycasts
 * between sampled points to find a landing spot. SetActive(true) opens a session through the
 * teleport service, spawns line-renderer and reticle scenes into the current scene and turns on
 * per-frame processing. Each frame, RenderTeleportArc samples the arc, passes the result through
 * every registered constraint, then recolors the line and places the reticle. Constraints arrive
 * and leave through service events subscribed in _Ready and removed in _ExitTree. SetActive(false)
 * frees the visuals and reports the arc's last point and its validity to the service through
 * Finish.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Graphics.LineRenderer;
using System.Collections.Generic;
using System.Linq;
using Syvelio.Physics;
namespace Syvelio.Player.Common.Teleport
{
    public partial class TeleportController : Node3D
    {
        [ExportCategory("Rendering")]
        [Export] private PackedScene _lineRendererScene = default!;
        [Export] private PackedScene _reticleScene = default!;
        [Export] private Color _validColor = new(0, 1, 0, 1);
        [Export] private Color _invalidColor = new(1, 0, 0, 1);

        [ExportCategory("Projectile Motion")]
        [Export(PropertyHint.Range, "0,20")] private float _projectileVelocity = 10f;
        [Export] private Vector3 _projectileGravity = new(0, -9.8f, 0);
        [Export(PropertyHint.Range, "10,50")] private int _arcResolution = 50;
        /// <summary>
        /// The mask includes blockers as well as targets so that blockers stop the arc. Only hits
        /// on the target layer count as landings, through IsTeleportSurface.
        /// </summary>
        [Export(PropertyHint.Layers3DPhysics)] private uint _arcCollisionMask = Layers.LocomotionTarget | Layers.LocomotionBlocker;

        private ITeleportService _teleportService = default!;
        private Sounds.ISoundEffectService _soundEffectService = default!;
        private LineRenderer? _lineRendererInstance;
        private Node3D? _reticleInstance;
        private bool _currentlyActive;
        private bool _validTeleport;
        /// <summary>
        /// With the defaults, each step is 2 / 50 = 0.04 s, so the last sample is at 49 × 0.04 =
        /// 1.96 s of flight.
        /// </summary>
        private float ProjectileTimestep => ArcProjectileSimulationDuration / _arcResolution;
        private Array<Vector3> _projectilePoints = new();
        /// <summary>
        /// Holds a copy of the points last sent to the line renderer so that SetPoints can be
        /// skipped when the arc has not moved.
        /// </summary>
        private Array<Vector3> _lastRenderedPoints = new();

        private StringName _colorName = new("albedo_color");
        private StringName _raycastPositionName = new("position");
        private StringName _raycastColliderName = new("collider");

        private const float ArcProjectileSimulationDuration = 2f;

        public TeleportResolverData CurrentTeleportResolverData { get; private set; }
        private readonly List<ITeleportConstraint> _constraints = new();
        public override void _Ready()
        {
            AssertionExceptionCustom.AssertNotNull(this, _lineRendererScene);
            AssertionExceptionCustom.AssertNotNull(this, _reticleScene);
            _teleportService = AppServiceLocator.Get<ITeleportService>();
            _soundEffectService = AppServiceLocator.Get<Sounds.ISoundEffectService>();

            _teleportService.OnTeleportConstraintAdded += OnTeleportConstraintAdded;
            _teleportService.OnTeleportConstraintRemoved += OnTeleportConstraintRemoved;


            base._Ready();
            // Processing stays off until SetActive(true) creates the visuals, because _Process
            // renders into instances that are null before then.
            SetProcess(false);
        }


        public override void _Process(double delta)
        {
            base._Process(delta);
            RenderTeleportArc();
        }

        public void SetActive(bool isActive)
        {
            AssertionExceptionCustom.AssertNotNull(this, _reticleScene);
            AssertionExceptionCustom.AssertNotNull(this, _lineRendererScene);

            if (isActive)
            {
                if (!_currentlyActive)
                {
                    // If the service refuses, the method returns before _currentlyActive is
                    // assigned, so the controller stays inactive and creates no visuals.
                    if (!_teleportService.Start(this))
                        return;

                    _lineRendererInstance = _lineRendererScene.Instantiate<LineRenderer>();
                    _lineRendererInstance.Name = "TeleportLineRenderer";
                    GetTree().CurrentScene.AddChild(_lineRendererInstance);

                    _reticleInstance = _reticleScene.Instantiate<Node3D>();
                    _reticleInstance.Name = "TeleportReticle";
                    GetTree().CurrentScene.AddChild(_reticleInstance);
                    _soundEffectService.PlayPlayerControllerInvokedTeleportVisuals();
                    // Renders once right away so the line and reticle are placed before the first
                    // _Process call.
                    RenderTeleportArc();
                    SetProcess(true);
                }
            }
            else
            {
                if (_currentlyActive)
                {
                    _lineRendererInstance?.QueueFree();
                    _reticleInstance?.QueueFree();
                    _soundEffectService.StopPlayerControllerInvokedTeleportVisuals();
                    // Last() is the exact hit point when the arc landed. Otherwise it is the final
                    // sampled point or the rejected hit.
                    _teleportService.Finish(this, _projectilePoints.Last(), _validTeleport, false);
                    SetProcess(false);
                }
            }
            // Assigned in both branches, so a repeated call with the current state does nothing.
            _currentlyActive = isActive;
        }
        private void RenderTeleportArc()
        {
            var startPosition = GlobalPosition;
            // Godot's forward axis is -Z, so the launch speed is _projectileVelocity along the
            // node's facing direction.
            var projectileVelocity = -GlobalTransform.Basis.Z * _projectileVelocity;
            _validTeleport = TryResolveTeleportArc(startPosition, projectileVelocity, out var endPosition);

            CurrentTeleportResolverData = new TeleportResolverData(_projectilePoints, _validTeleport);
            // Constraints run after the raycast and can only change what they return. The reticle
            // position still comes from the raycast, but its visibility follows the constrained
            // validity.
            CurrentTeleportResolverData = ApplyConstraints(CurrentTeleportResolverData);
            _validTeleport = CurrentTeleportResolverData.IsValid;

            UpdateLineRenderer();
            UpdateReticle(endPosition);
        }

        private void UpdateLineRenderer()
        {
            AssertionExceptionCustom.AssertNotNull(this, _lineRendererInstance);

            // The color is set only together with new points, so nothing is updated while the arc
            // is unchanged.
            if (ArePointsEqual(_lastRenderedPoints, _projectilePoints))
                return;

            _lineRendererInstance.SetPoints(_projectilePoints);
            // A copy is needed because _projectilePoints is cleared and refilled on every render.
            _lastRenderedPoints = new Array<Vector3>(_projectilePoints);
            _lineRendererInstance.MaterialOverride.Set(_colorName, _validTeleport ? _validColor : _invalidColor);
        }

        private void UpdateReticle(Vector3 endPosition)
        {
            AssertionExceptionCustom.AssertNotNull(this, _reticleInstance);
            _reticleInstance.Visible = _validTeleport;
            _reticleInstance.GlobalPosition = endPosition;
        }

        private bool TryResolveTeleportArc(Vector3 startPosition, Vector3 projectileVelocity, out Vector3 endPosition)
        {
            var spaceState = GetWorld3D().DirectSpaceState;
            _projectilePoints.Clear();
            _projectilePoints.Add(startPosition);

            // Starts at 1 because index 0 is the start point, which gives at most _arcResolution
            // points in total.
            for (var projectileTimestep = 1; projectileTimestep < _arcResolution; projectileTimestep++)
            {
                var projectilePosition = ComputeProjectileMotion(startPosition, projectileVelocity, projectileTimestep * ProjectileTimestep);
                _projectilePoints.Add(projectilePosition);

                // Casting from the previous sample to the current one tests each straight segment
                // of the arc, so thin surfaces between samples are still hit.
                var rayQuery = new PhysicsRayQueryParameters3D
                {
                    From = _projectilePoints[projectileTimestep - 1],
                    To = _projectilePoints[projectileTimestep],

                    CollideWithAreas = true,
                    CollisionMask = _arcCollisionMask
                };

                var results = spaceState.IntersectRay(rayQuery);
                if (results.Count == 0)
                    continue;

                // A hit on anything without the target layer, such as a blocker, ends the arc as
                // invalid.
                if (!IsTeleportSurface((CollisionObject3D)results[_raycastColliderName]))
                    break;

                var normal = (Vector3)results["normal"];
                // The surface must face upward: walls (dot 0) and ceilings (negative) are
                // rejected. A 45° slope gives about 0.71 and passes.
                if (normal.Dot(Vector3.Up) <= 0)
                    break;

                // Replaces the sampled point with the exact hit so the line ends on the surface.
                // No later points are added.
                _projectilePoints[projectileTimestep] = (Vector3)results[_raycastPositionName];
                endPosition = _projectilePoints[projectileTimestep];
                return true;
            }

            // When nothing valid is hit, the end falls back to the start and the point list holds
            // every sample up to the loop's end or the rejected hit.
            endPosition = startPosition;
            return false;
        }

        private Vector3 ComputeProjectileMotion(Vector3 startPosition, Vector3 projectileVelocity, float time)
            => startPosition + (projectileVelocity * time + 0.5f * Mathf.Pow(time, 2) * _projectileGravity);

        private static bool IsTeleportSurface(CollisionObject3D collider)
            => (collider.CollisionLayer & Layers.LocomotionTarget) != 0;

        private static bool ArePointsEqual(Array<Vector3> a, Array<Vector3> b)
        {
            if (a.Count != b.Count)
                return false;

            for (var i = 0; i < a.Count; i++)
            {
                // Uses an approximate comparison, so tiny floating-point jitter does not count as
                // a change.
                if (!a[i].IsEqualApprox(b[i]))
                    return false;
            }

            return true;
        }

        private void OnTeleportConstraintRemoved(ITeleportConstraint teleportconstraint)
        {
            _constraints.Remove(teleportconstraint);
        }
        private void OnTeleportConstraintAdded(ITeleportConstraint teleportconstraint)
        {
            _constraints.Add(teleportconstraint);
        }
        protected TeleportResolverData ApplyConstraints(TeleportResolverData resolverData)
        {
            var data = resolverData;
            // Constraints run in the order they were added, and each one receives the previous
            // constraint's output.
            foreach (var constraint in _constraints)
            {
                data = constraint.Apply(data);
            }
            return data;
        }

        public override void _ExitTree()
        {
            base._ExitTree();
            // Stops the teleport sound even if the node leaves the tree while the arc is still
            // active.
            _soundEffectService.StopPlayerControllerInvokedTeleportVisuals();
            _teleportService.OnTeleportConstraintRemoved -= OnTeleportConstraintRemoved;
            _teleportService.OnTeleportConstraintAdded -= OnTeleportConstraintAdded;
        }
    }
}
