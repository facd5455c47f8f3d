/*
 * Drives a 3D pointer that turns a child ray's hits into pointer events and keeps a laser box mesh
 * and a target indicator in step with them. Each frame, _Process checks the suppression area and
 * the ray and picks a target, with a held press taking priority over the ray's current hit. It
 * compares that target with last frame's target and point, raises the matching XrPointerEvent
 * calls and picks VisibleHit, VisibleMove or VisibleMiss. Exported setters push their values to
 * child nodes only while in the tree, and _Ready pushes them all once. Subclasses feed
 * ButtonPressed/ButtonReleased and may override Device and the Visible* methods.
 */
using Godot;
using Godot.Collections;
using Syvelio.Physics;

namespace Syvelio.UI.Pointer
{
    public partial class UiPointerBase : Node3D
    {
        public enum PointerWorld
        {
            Local,
            Remote
        }

        public enum LaserLengthType
        {
            Full,
            Collide
        }

        public enum LaserShow
        {
            Hide,
            Show,
            Collide
        }

        /// <summary>
        /// Bits 20 and 22 are set; the suppress mask below shares bit 22.
        /// </summary>
        private const int DefaultMask = (1 << 22) | (1 << 20);
        private const int DefaultSuppressMask = 1 << 22;

        /// <summary>
        /// Paths are relative to this node, so the scene must contain children SuppressArea (with a
        /// CollisionShape3D child), RayCast and Laser.
        /// </summary>
        private static readonly NodePath NodePathSuppressArea = new("SuppressArea");
        protected static readonly NodePath NodePathRayCast = new("RayCast");
        private static readonly NodePath NodePathLaser = new("Laser");
        private static readonly NodePath NodePathSuppressAreaCollisionShape3D = new("SuppressArea/CollisionShape3D");

        /// <summary>
        /// Godot's C# signal convention drops the EventHandler suffix, so this declares a signal
        /// named PointingEvent.
        /// </summary>
        [Signal]
        public delegate void PointingEventEventHandler(Syvelio.UI.Pointer.XrPointerEvent @event);

        private bool _enabled = true;
        private float _distance = 10;

        #region General

        [ExportGroup("General")]
        [Export]
        private PointerWorld _pointerWorld = PointerWorld.Local;

        private LaserLengthType _laserLength = LaserLengthType.Full;
        private Godot.Material _laserMaterial;
        private Godot.Material _laserHitMaterial;

        /// <summary>
        /// Disabling also stops _Process from picking targets, so on the next frame a previously
        /// tracked target gets an Exited event.
        /// </summary>
        [Export]
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                if (IsInsideTree())
                {
                    UpdatePointer();
                }
            }
        }

        /// <summary>
        /// Length of the ray along local -Z, which is also the laser length in Full mode and on a
        /// miss.
        /// </summary>
        [Export]
        public float Distance
        {
            get => _distance;
            set
            {
                _distance = value;
                if (IsInsideTree())
                {
                    UpdateDistance();
                }
            }
        }

        [Export] public string ActiveButtonAction = "trigger_click";

        #endregion

        #region Laser

        protected LaserShow _showLaser = LaserShow.Show;

        [ExportGroup("Laser")]
        [Export]
        public LaserShow ShowLaser
        {
            get => _showLaser;
            set
            {
                _showLaser = value;
                if (IsInsideTree())
                {
                    UpdatePointer();
                }
            }
        }

        [Export]
        public LaserLengthType LaserLength
        {
            get => _laserLength;
            set
            {
                _laserLength = value;
                if (IsInsideTree())
                {
                    UpdatePointer();
                }
            }
        }

        [Export]
        public Godot.Material LaserMaterial
        {
            get => _laserMaterial;
            set
            {
                _laserMaterial = value;
                if (IsInsideTree())
                {
                    UpdatePointer();
                }
            }
        }

        [Export]
        public Godot.Material LaserHitMaterial
        {
            get => _laserHitMaterial;
            set
            {
                _laserHitMaterial = value;
                if (IsInsideTree())
                {
                    UpdatePointer();
                }
            }
        }

        #endregion

        #region Target

        /// <summary>
        /// The indicator only appears while a target is tracked; see the setter and VisibleHit.
        /// </summary>
        protected bool _showTargetIndicator = false;

        private float _targetRadius = 0.01f;
        private Godot.Material _targetMaterial;

        [ExportGroup("Target")]
        [Export]
        public bool ShowTargetIndicator
        {
            get => _showTargetIndicator;
            set
            {
                _showTargetIndicator = value;
                // Sets visibility directly instead of calling UpdatePointer, so the laser is left
                // as it is.
                if (IsInsideTree() && _targetIndicator != null)
                {
                    _targetIndicator.Visible = Enabled && ShowTargetIndicator && _lastTargetCollider != null;
                }
            }
        }

        /// <summary>
        /// Must be assigned in the scene, since UpdateTargetRadius and the Visible* methods assert
        /// it is not null and _Ready reaches them.
        /// </summary>
        [Export]
        protected MeshInstance3D _targetIndicator;

        /// <summary>
        /// Only applied when the indicator's mesh is a SphereMesh; the height is kept at twice the
        /// radius, so 0.01 gives a height of 0.02.
        /// </summary>
        [Export]
        public float TargetRadius
        {
            get => _targetRadius;
            set
            {
                _targetRadius = value;
                if (IsInsideTree())
                {
                    UpdateTargetRadius();
                }
            }
        }

        [Export]
        public Godot.Material TargetMaterial
        {
            get => _targetMaterial;
            set
            {
                _targetMaterial = value;
                if (IsInsideTree())
                {
                    UpdateTargetMaterial();
                }
            }
        }

        #endregion

        #region Collision

        [ExportGroup("Collision")]
        [Export(PropertyHint.Layers3DPhysics)]
        public uint CollisionMask
        {
            get => _collisionMask;
            set
            {
                _collisionMask = value;
                if (IsInsideTree())
                {
                    UpdateCollisionMask();
                }
            }
        }

        private uint _collisionMask = DefaultMask;

        [Export]
        public bool CollideWithBodies
        {
            get => _collideWithBodies;
            set
            {
                _collideWithBodies = value;
                if (IsInsideTree())
                {
                    UpdateCollideWithBodies();
                }
            }
        }

        [Export]
        public bool CollideWithAreas
        {
            get => _collideWithAreas;
            set
            {
                _collideWithAreas = value;
                if (IsInsideTree())
                {
                    UpdateCollideWithAreas();
                }
            }
        }

        private bool _collideWithBodies = true;
        private bool _collideWithAreas;

        #endregion

        #region Suppression

        [ExportGroup("Suppression")]
        [Export]
        public float SuppressRadius
        {
            get => _suppressRadius;
            set
            {
                _suppressRadius = value;
                if (IsInsideTree())
                {
                    UpdateSuppressRadius();
                }
            }
        }

        [Export(PropertyHint.Layers3DPhysics)]
        private uint SuppressMask
        {
            get => _suppressMask;
            set
            {
                _suppressMask = value;
                if (IsInsideTree())
                {
                    UpdateSuppressMask();
                }
            }
        }

        /// <summary>
        /// While any body or area matching SuppressMask overlaps this sphere, _Process picks no
        /// target.
        /// </summary>
        private float _suppressRadius = 0.01f;
        private uint _suppressMask = DefaultSuppressMask;

        #endregion

        #region RemotePointer

        [ExportGroup("RemotePointer")]
        [Export]
        public LaserPointerTypes LaserPointerType = LaserPointerTypes.PC;

        /// <summary>
        /// When set, both the laser and the indicator use _laserRemoteMaterial in place of their
        /// normal materials.
        /// </summary>
        [Export]
        public bool ShowRemoteLaserPointer = false;
        [Export]
        private Godot.Material _laserRemoteMaterial;

        #endregion

        /// <summary>
        /// Last frame's target, not a fresh raycast result.
        /// </summary>
        protected Node3D CurrentTarget => _lastTargetCollider;

        /// <summary>
        /// Set by ButtonPressed and cleared by ButtonReleased; while set, _Process reports it as
        /// the target even if the ray now hits something else.
        /// </summary>
        protected Node3D _targetCollider = null!;

        //The collider we are pointing at.
        private Node3D _lastTargetCollider = null!;

        /// <summary>
        /// Hit point of the last frame, used as the "from" point of Moved and as the point for
        /// Exited.
        /// </summary>
        private Vector3 _lastCollidedAt = Vector3.Zero;

        /// <summary>
        /// Copy of XRServer.WorldScale, refreshed in _Process when it drifts by more than 1e-6.
        /// </summary>
        private float _worldScale = 1f;

        /// <summary>
        /// Tag placed on every event raised from _Process; subclasses override it.
        /// </summary>
        protected virtual XrPointerEvent.DeviceType Device => XrPointerEvent.DeviceType.PcDevice;

        #region INIT

        /// <summary>
        /// Skipped in the editor so that opening the scene doesn't resize meshes or retarget the
        /// ray; otherwise each cached setting is pushed to the child nodes once.
        /// </summary>
        public override void _Ready()
        {
            if (Engine.IsEditorHint()) return;
            _worldScale = (float) XRServer.WorldScale;
            UpdateDistance();
            UpdatePointer();
            UpdateTargetRadius();
            UpdateTargetMaterial();
            UpdateCollisionMask();
            UpdateCollideWithBodies();
            UpdateCollideWithAreas();
            UpdateSuppressRadius();
            UpdateSuppressMask();
        }

        #endregion

        #region Per Frame

        public override void _Process(double delta)
        {
            if (Engine.IsEditorHint() || !IsInsideTree()) return;
            // The tolerance avoids rewriting the cached scale over float noise.
            var worldScale = (float) XRServer.WorldScale;
            if (Mathf.Abs(_worldScale - worldScale) > 1e-06f)
            {
                _worldScale = worldScale;
            }
            Node3D target = null;
            var collidedAt = new Vector3();
            var suppressArea = GetNode<Area3D>(NodePathSuppressArea);
            var raycast = GetNode<RayCast3D>(NodePathRayCast);
            // Any overlap in the suppress area, a disabled pointer or no ray hit all leave target
            // null, which ends an existing hover.
            if (Enabled && !suppressArea.HasOverlappingBodies() && !
                    suppressArea.HasOverlappingAreas() && raycast.IsColliding())
            {
                // With a held press, the reported point is the ray's current hit, even if that
                // lies on a different object.
                if (_targetCollider != null)
                {
                    collidedAt = raycast.GetCollisionPoint();
                    target = _targetCollider;
                }
                else
                {
                    // A collider whose layer shares a bit with Layers.Interactable counts as an
                    // occluder: the ray stops on it but no target is taken. A collider that is not
                    // a Node3D also ends up as null through the cast.
                    if (!IsOccluder(raycast.GetCollider()))
                    {
                        collidedAt = raycast.GetCollisionPoint();
                        target = raycast.GetCollider() as Node3D;
                    }
                }
            }

            // No target now and none before means nothing to report, so the remaining state is
            // left as it is.
            if (target == null && _lastTargetCollider == null)
            {
                return;
            }

            // Events are raised only for the Local world; for Remote no case matches, but the
            // tracked target and point are still updated below.
            switch (_pointerWorld)
            {
                case PointerWorld.Local:
                    // New hover: Entered, then Moved with the same point as both the new and the
                    // previous position.
                    if (target != null && _lastTargetCollider == null)
                    {
                        XrPointerEvent.Entered(this, target, collidedAt, Device);
                        XrPointerEvent.Moved(this, target, collidedAt, collidedAt, Device);
                        VisibleHit(collidedAt);
                    }
                    else
                    {
                        if (target == null && _lastTargetCollider != null)
                        {
                            XrPointerEvent.Exited(this, _lastTargetCollider, _lastCollidedAt, Device);
                            VisibleMiss();
                        }
                        else
                        {
                            // Switching targets exits the old one before entering the new one.
                            // VisibleMove is enough here because the laser and indicator already
                            // show a hit.
                            if (target != _lastTargetCollider)
                            {
                                XrPointerEvent.Exited(this, _lastTargetCollider, _lastCollidedAt, Device);
                                XrPointerEvent.Entered(this, target, collidedAt, Device);
                                XrPointerEvent.Moved(this, target, collidedAt, collidedAt, Device);
                                VisibleMove(collidedAt);
                            }
                            else
                            {
                                // Same target: Moved fires only if the point changed, with the
                                // previous point as "from".
                                if (collidedAt != _lastCollidedAt)
                                {
                                    XrPointerEvent.Moved(this, target, collidedAt, _lastCollidedAt, Device);
                                    VisibleMove(collidedAt);
                                }
                            }
                        }
                    }

                    break;
            }

            // Stored on every branch so that the next frame compares against this one.
            _lastTargetCollider = target;
            _lastCollidedAt = collidedAt;
        }

        #endregion

        /// <summary>
        /// Keeps the ray's X and Y and sets Z to the negated distance, so a Distance of 10 points
        /// the ray 10 units down local -Z; the laser is then redrawn at its new length.
        /// </summary>
        private void UpdateDistance()
        {
            var raycast = GetNode<RayCast3D>(NodePathRayCast);
            var target = raycast.TargetPosition;
            target.Z = -_distance;
            raycast.TargetPosition = target;
            UpdatePointer();
        }

        private void UpdateTargetRadius()
        {
            Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this,_targetIndicator);
            if (_targetIndicator.Mesh is SphereMesh sphere)
            {
                sphere.Radius = TargetRadius;
                sphere.Height = TargetRadius * 2;
            }
        }

        /// <summary>
        /// A null indicator makes the lifted comparison false, so nothing happens; only surface
        /// slot 0 is overridden.
        /// </summary>
        protected void UpdateTargetMaterial()
        {
            if (_targetIndicator?.GetSurfaceOverrideMaterialCount() > 0)
            {
                _targetIndicator?.SetSurfaceOverrideMaterial(0, ShowRemoteLaserPointer ? _laserRemoteMaterial : TargetMaterial);
            }
        }

        private void UpdateCollisionMask()
        {
            var raycast = GetNode<RayCast3D>(NodePathRayCast);
            raycast.CollisionMask = _collisionMask;
        }

        private void UpdateCollideWithBodies()
        {
            var raycast = GetNode<RayCast3D>(NodePathRayCast);
            raycast.CollideWithBodies = _collideWithBodies;
        }

        private void UpdateCollideWithAreas()
        {
            var raycast = GetNode<RayCast3D>(NodePathRayCast);
            raycast.CollideWithAreas = _collideWithAreas;
        }

        /// <summary>
        /// Only a SphereShape3D is resized; any other shape keeps its size.
        /// </summary>
        private void UpdateSuppressRadius()
        {
            var collisionShape = GetNode<CollisionShape3D>(NodePathSuppressAreaCollisionShape3D);
            if (collisionShape.Shape is SphereShape3D sphere)
            {
                sphere.Radius = _suppressRadius;
            }
        }

        private void UpdateSuppressMask()
        {
            var suppressArea = GetNode<Area3D>(NodePathSuppressArea);
            suppressArea.CollisionMask = _suppressMask;
        }

        /// <summary>
        /// Redraws from the stored target and point without casting again.
        /// </summary>
        protected void UpdatePointer()
        {
            if (Enabled && _lastTargetCollider != null)
            {
                VisibleHit(_lastCollidedAt);
            }
            else
            {
                VisibleMiss();
            }
        }

        /// <summary>
        /// Anything that is not a CollisionObject3D is never an occluder.
        /// </summary>
        private static bool IsOccluder(GodotObject collider)
        {
            if (collider is CollisionObject3D obj)
            {
                return (obj.CollisionLayer & Layers.Interactable) != 0;
            }

            return false;
        }

        /// <summary>
        /// Uses the ray's current hit without checking Enabled or suppression. It latches the
        /// target and point and raises Pressed; an occluder or a non-Node3D hit raises nothing.
        /// </summary>
        protected void ButtonPressed(XrPointerEvent.DeviceType device)
        {
            var raycast = GetNode<RayCast3D>(NodePathRayCast);
            if (raycast.IsColliding())
            {
                if (raycast.GetCollider() is Node3D target)
                {
                    if (!IsOccluder(target))
                    {
                        _targetCollider = target;
                        _lastCollidedAt = raycast.GetCollisionPoint();
                        XrPointerEvent.Pressed(this, _targetCollider, _lastCollidedAt, device);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless a press is held. Because the point is zeroed, a following frame on
        /// the same target reports its Moved from the origin.
        /// </summary>
        protected void ButtonReleased(XrPointerEvent.DeviceType device)
        {
            if (_targetCollider != null)
            {
                XrPointerEvent.Released(this, _targetCollider, _lastCollidedAt, device);
                _targetCollider = null;
                _lastCollidedAt = Vector3.Zero;
            }
        }

        /// <summary>
        /// Priority: no override slot leaves the material unchanged, then the remote material, then
        /// the hit material (only on a hit and only if one is set), else the normal laser material.
        /// </summary>
        private void UpdateLaserActiveMaterial(bool hit)
        {
            // Asserted even when remote display is off, so a remote material must be assigned.
            Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this,_laserRemoteMaterial);
            var laserMesh = GetNode<MeshInstance3D>(NodePathLaser);
            if (laserMesh.GetSurfaceOverrideMaterialCount() == 0)
            {
                return;
            }

            if (ShowRemoteLaserPointer)
            {
                laserMesh.SetSurfaceOverrideMaterial(0, _laserRemoteMaterial);
                return;
            }

            if (hit && _laserHitMaterial != null)
            {
                laserMesh.SetSurfaceOverrideMaterial(0, LaserHitMaterial);
            }
            else
            {
                laserMesh.SetSurfaceOverrideMaterial(0, LaserMaterial);
            }
        }

        /// <summary>
        /// Moves the indicator to the hit point but keeps its rotation. The laser is shown in both
        /// the Show and Collide modes.
        /// </summary>
        protected virtual void VisibleHit(Vector3 at)
        {
            Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this,_targetIndicator);
            _targetIndicator.GlobalTransform = new Transform3D(_targetIndicator.GlobalTransform.Basis, at);
            _targetIndicator.Visible = ShowTargetIndicator;

            var laser = GetNode<MeshInstance3D>(NodePathLaser);
            if (ShowLaser != LaserShow.Hide && laser.Mesh is BoxMesh mesh)
            {
                UpdateLaserActiveMaterial(true);
                // The box is centered at half its length along -Z so that it spans from this node
                // to its end. For a hit 4 units away, the size Z is 4 and the position Z is -2.
                if (LaserLength == LaserLengthType.Collide)
                {
                    var absDistance = at.DistanceTo(GlobalTransform.Origin);
                    mesh.Size = mesh.Size with {Z = absDistance};
                    laser.Position = laser.Position with {Z =-absDistance*.5f};
                }
                else
                {
                    mesh.Size = mesh.Size with {Z = _distance};
                    laser.Position = laser.Position with {Z =-_distance*.5f};
                }

                laser.Visible = true;
            }
            else
            {
                laser.Visible = false;
            }
        }

        /// <summary>
        /// Only Collide mode stretches the laser; in Full mode it keeps its length and only the
        /// indicator follows the point.
        /// </summary>
        protected virtual void VisibleMove(Vector3 at)
        {
            Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this,_targetIndicator);
            if (ShowTargetIndicator)
            {
                _targetIndicator.GlobalTransform = new Transform3D(_targetIndicator.GlobalTransform.Basis, at);
            }

            if (LaserLength == LaserLengthType.Collide)
            {
                var mesh = GetNode<MeshInstance3D>(NodePathLaser);
                if (mesh.Mesh is not BoxMesh boxMesh)
                {
                    return;
                }

                var abs_distance = at.DistanceTo(GlobalTransform.Origin);
                boxMesh.Size = boxMesh.Size with {Z = abs_distance};
                mesh.Position = mesh.Position with {Z =-abs_distance*.5f};
            }
        }

        /// <summary>
        /// Resets the laser to full Distance length. It stays visible only in Show mode, so Collide
        /// mode hides the laser when nothing is hit.
        /// </summary>
        protected virtual void VisibleMiss()
        {
            Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this,_targetIndicator);
            _targetIndicator.Visible = false;
            UpdateLaserActiveMaterial(false);
            var mesh = GetNode<MeshInstance3D>(NodePathLaser);
            if (mesh.Mesh is BoxMesh boxMesh)
            {
                mesh.Visible = ShowLaser == LaserShow.Show;
                boxMesh.Size = boxMesh.Size with {Z = _distance};
                mesh.Position = mesh.Position with {Z =-_distance*.5f};
            }
        }

    }
}
