using Godot;

namespace Syvelio.Player.PC
{
    /// <summary>
    /// Default PC input-to-motion translator and shared movement math.
    /// </summary>
    public static class LocalPcPlayerInputHelper
    {
        private static readonly StringName StringNameRaycastPosition = new StringName("position");

        /// <summary>
        /// Physics layer bitmask values; floor rays hit only the environment layer, while
        /// MoveIfAble blocks on environment and enemy layers.
        /// </summary>
        private const uint EnvironmentPhysicsLayer = 256u;

        private const uint EnemiesPhysicsLayer = 512u;

        /// <summary>
        /// Floors more than 5 units below the node are not found, so slope following is skipped
        /// there.
        /// </summary>
        private const float FloorRaycastMaxDistance = 5f;

        /// <summary>
        /// A slope of difference where the delta Y is as much as the X/Z represented as a value from 0 to 1
        /// </summary>
        private const float MaxSlope = 5f;

        /// <summary>
        /// Returns a displacement for this frame, not a velocity: each axis is -1, 0 or 1 scaled by
        /// delta, so opposite keys cancel.
        /// </summary>
        public static Vector3 GetDefaultDesiredTranslationFromInput(double delta, Node3D nodeToRotate, MovementInput input)
        {
            var nodeBasis = nodeToRotate.Transform.Basis;
            
            float HorizontalMoveStrength = (AsFloat(input.IsMoveRightPressed) - AsFloat(input.IsMoveLeftPressed)) * (float)delta;
            float VerticalMoveStrength = (AsFloat(input.IsMoveUpPressed) - AsFloat(input.IsMoveDownPressed)) * (float)delta;
            float ForwardMoveStrength = (AsFloat(input.IsMoveForwardPressed) - AsFloat(input.IsMoveBackwardPressed)) * (float)delta;


            // Y is dropped before normalizing so looking up or down does not slow or lift
            // horizontal movement; forward uses -Z as the node's facing.
            var horizontalRightAxis = (nodeBasis.X with { Y = 0 }).Normalized();
            var verticalUpAxis = Vector3.Up;
            var forwardAxis = (-nodeBasis.Z with { Y = 0 }).Normalized();
            float speedBoost = input.IsSprintKeyPressed ? input.SprintSpeedMultiplier : 1;
            var localVelocity = horizontalRightAxis * HorizontalMoveStrength + verticalUpAxis * VerticalMoveStrength + forwardAxis * ForwardMoveStrength;
            // LimitLength caps the combined vector at length delta before sprint, so diagonal
            // movement is no faster than one axis, e.g. right+forward at delta 0.016 gives length
            // 0.016, not 0.0226.
            localVelocity = localVelocity.LimitLength((float)delta) * speedBoost;

            return localVelocity;
        }

        /// <summary>
        /// Zero translation returns early, skipping the floor raycasts and shape queries.
        /// </summary>
        public static void PerformDefaultMovementFromTranslation(Node3D nodeToMove, Vector3 translation)
        {
            if (translation.IsZeroApprox())
            {
                return;
            }
            
            PhysicsDirectSpaceState3D SpaceState = nodeToMove.GetWorld3D().DirectSpaceState;
            // Slope adjustment runs first so the Y step below includes the floor-following offset.
            translation = MoveOnSlopeIfAny(SpaceState, nodeToMove, translation);
            // Each axis is tested and applied separately, so blocking one axis still lets the
            // others slide along walls; X, Y, Z order matters because each check uses the position
            // after the previous move.
            MoveIfAble(SpaceState, nodeToMove, translation with { Y = 0, Z = 0 });
            MoveIfAble(SpaceState, nodeToMove, translation with { X = 0, Z = 0 });
            MoveIfAble(SpaceState, nodeToMove, translation with { X = 0, Y = 0 });
        }


        /// <summary>
        /// If head is, for example, descending a stair in front (relative rotation), the expected repose behavior
        /// would be to translate (just a bit) on the Y axis so following the slope of the stair. The following
        /// routine, therefore, sets the translation Y that angle using raycasting (cheaper than full collision detection).
        /// </summary>
        private static Vector3 MoveOnSlopeIfAny(PhysicsDirectSpaceState3D physicsSpace ,Node3D positionNode, Vector3 translation)
        {
            // Only horizontal movement can follow a slope; pure vertical input is returned
            // unchanged.
            var direction = translation with { Y = 0 };
            if (direction.IsZeroApprox())
            {
                return translation;
            }
            
            var oldPosDistance = FindDistanceToFloor(physicsSpace, positionNode.GlobalPosition);
            var newPosDistance = FindDistanceToFloor(physicsSpace, positionNode.GlobalPosition + direction);

            if (oldPosDistance.HasValue && newPosDistance.HasValue)
            {
                // Positive when the floor ahead is farther below (descending). E.g. 1.0 now and
                // 1.2 ahead gives 0.2, so Y is lowered by 0.2.
                var angle = newPosDistance.Value - oldPosDistance.Value;
                // Rise over run must stay under MaxSlope (5); steeper drops or walls leave the
                // translation untouched. Both rays must hit, otherwise no adjustment.
                if (Mathf.Abs(angle)/direction.Length() < MaxSlope)
                {
                    // The result is renormalized to the original length, so slopes bend the
                    // direction without changing per-frame speed.
                    translation = (translation with { Y = translation.Y - angle }).Normalized() * translation.Length();
                }
            }

            return translation;
        }
        
        private static float? FindDistanceToFloor(PhysicsDirectSpaceState3D physicsSpace, Vector3 position)
        {
            var rayQuery = new PhysicsRayQueryParameters3D
            {
                CollideWithAreas = true,           
                CollideWithBodies = true,          
                CollisionMask = EnvironmentPhysicsLayer,
                From = position,        
                To = position + Vector3.Down * FloorRaycastMaxDistance     
            };

            var hit = physicsSpace.IntersectRay(rayQuery);
            // IntersectRay returns an empty dictionary on miss; the null-conditional also covers a
            // null result.
            if (hit?.Count > 0)
            {
                var pos = hit[StringNameRaycastPosition];
                // Height of the ray origin above the hit point, always non-negative because the
                // ray points straight down.
                return position.Y - pos.AsVector3().Y;
            }

            return null;
        }

        /// <summary>
        /// Moves a particular node only if the target space is free (for example, walking but not going through walls).
        /// </summary>
        public static void MoveIfAble(PhysicsDirectSpaceState3D physicsSpace, Node3D nodeToMove, Vector3 translation)
        {

            // A 0.1-radius sphere at the destination stands in for the body; anything on either
            // layer overlapping it cancels the whole move, with no partial step.
            var shapeQuery = new PhysicsShapeQueryParameters3D()
            {
                CollideWithAreas = true,           
                CollideWithBodies = true,
                CollisionMask = EnvironmentPhysicsLayer | EnemiesPhysicsLayer,  
                Shape = new SphereShape3D() { Radius = 0.1f },
                Transform = new Transform3D(Basis.Identity, nodeToMove.GlobalPosition + translation),
            };

            var results = physicsSpace.IntersectShape(shapeQuery);
            if (results.Count == 0)
            {
                nodeToMove.GlobalTranslate(translation);
            }
        }
        

        /// <summary>
        /// Game-neutral default mapping from raw mouse delta to negative yaw/pitch.
        /// </summary>
        public static Vector3 GetDefaultDeltaRotationFromMouseDeltaMotion(Vector2 mouseDelta)
        {
            // Mouse Y drives pitch (rotation X) and mouse X drives yaw (rotation Y); both are
            // negated so moving the mouse right or down turns right or down. No sensitivity
            // scaling is applied here.
            return new Vector3(-mouseDelta.Y, -mouseDelta.X, 0);
        }

        public static void PerformDefaultRotationFromDeltaRotation(Node3D nodeToRotate, Vector3 deltaRotation)
        {
            nodeToRotate.Rotation += deltaRotation;
            ClampRotation(nodeToRotate);
        }
        
        public static void ClampRotation(Node3D nodeToRotate)
        {
            // Pitch is held just inside ±π/2 so the view cannot flip past straight up or down.
            nodeToRotate.Rotation = nodeToRotate.Rotation with { X = Mathf.Clamp(nodeToRotate.Rotation.X, -1.5707954f, 1.5707954f) };
        }


        private static float AsFloat(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Returns the transform of a straight line from the camera through the current mouse position.
        /// </summary>
        public static Transform3D GetMouseTransform3D(Camera3D camera)
        {
            var mousePos = camera.GetViewport().GetMousePosition();

            var origin = camera.ProjectRayOrigin(mousePos);
            var normal = camera.ProjectRayNormal(mousePos);
            var newTransform = Transform3D.Identity;
            // LookingAt orients -Z along the ray direction from an identity origin before the
            // transform is moved to the ray origin.
            newTransform = newTransform.LookingAt(normal);
            return newTransform.Translated(origin);
        }
    }
}
