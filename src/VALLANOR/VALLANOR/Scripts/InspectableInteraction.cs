/*
 * Lets a local desktop player inspect an object. Starting the interaction teleports the player to
 * a reference node's pose and makes this the movement override. While it is the override, keys pan
 * the player inside a rectangle on that node's local X/Y plane, mouse motion turns the view, and
 * teleport requests are marked invalid. The teleport constraint is added and removed along with
 * the override. Escape teleports the player back to the transform recorded at start and clears the
 * override.
 */
using Godot;
using System.Collections.Generic;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Tooltips;
using Syvelio.Player.PC;
using Syvelio.Synchronisation;
using Syvelio.Player.Common;
using Syvelio.Player.Common.Teleport;
using Syvelio.Foundation;

namespace VALLANOR.VALLANOR.Scripts
{
    [GlobalClass]
    public partial class InspectableInteraction : Syvelio.Interaction.Common.Interaction, IMovementOverride, IActionTooltipsProvider, ITeleportConstraint
    {
        /// <summary>
        /// Pan speed in the reference node's local units per second, per axis, while a key is held.
        /// </summary>
        [Export] private float _wasdPanSensitivity = 1;
        [Export] private Node3D _playerMovementReferencePlane;
        
        private readonly ITeleportService _teleportService =  
            AppServiceLocator.Get<ITeleportService>();
        
        protected readonly ILocalPlayerService LocalPlayerService = 
            AppServiceLocator.Get<ILocalPlayerService>();

        private readonly IPlatformInfo _platformInfoService =
            AppServiceLocator.Get<IPlatformInfo>();

        public void OnMovementOverrideRemoved()
        {
            _teleportService.RemoveTeleportConstraint(this);
        }

        public void OnMovementOverrideAdded()
        {
            _teleportService.AddTeleportConstraint(this);
        }

        private readonly IActionTooltips _hoveredActionTooltips = new SimpleActionTooltips(
            new TranslatedTooltipData("Tryk E eller venstre mus for at inspicere"), 
            null, 
            null);

        public IActionTooltips OptionalActionTooltips { get; } = new SimpleActionTooltips(
            null, 
            null, 
            new TranslatedTooltipData("Tryk Esc for at vende tilbage"));

        public IActionTooltips DesiredTooltips
        {
            get
            {
                // The inspect prompt appears only while this interaction is not the active
                // override; during inspection no hover tooltip is returned.
                if (LocalPlayerService.CurrentMovementOverride != this)
                {
                    return _hoveredActionTooltips;
                }

                return null;
            }
        }

        /// <summary>
        /// Half-widths of the allowed pan rectangle in the reference node's local X and Y; the
        /// default gives a 1 by 1 area centred on its origin.
        /// </summary>
        [Export] private Vector2 _movementExtents = new(0.5f, 0.5f);

        public override void _Ready()
        {
            base._Ready();
            
            // InteractionStart and PerformMovement both dereference the reference node, so it must
            // be assigned.
            AssertionExceptionCustom.AssertNotNull(this, _playerMovementReferencePlane);
        }

        public override void InteractionInitialize(Interactable self)
        {
            base.InteractionInitialize(self);
            // Makes this interaction the interactable's hover tooltip provider.
            self.HoveredActionTooltipsProvider = this;
        }

        protected override void InteractionStart(Interactable self, Transform3D interactorGlobalTransform, Vector3 hitGlobalPosition)
        {
            base.InteractionStart(self, interactorGlobalTransform, hitGlobalPosition);

            // A repeated start during an active inspection returns here, so the saved return
            // transform is not overwritten with the inspection pose.
            if (LocalPlayerService.CurrentMovementOverride == this)
            {
                return;
            }
            
            // The teleport and override apply only on desktop with a local player, but the
            // interactor transform is recorded either way.
            if (_platformInfoService.HasLocalPlayer && _platformInfoService.IsDesktopDevice)
            {
                TeleportPlayerOneShot(_playerMovementReferencePlane.GlobalPosition, _playerMovementReferencePlane.GlobalRotation);
                
                LocalPlayerService.CurrentMovementOverride = this;
            }
            
            _originalInteractorGlobalTransform = interactorGlobalTransform;
        }

        /// <summary>
        /// Being async void, this returns to the caller before the teleport finishes, and
        /// exceptions are logged because they cannot reach the caller.
        /// </summary>
        private async void TeleportPlayerOneShot(Vector3 position, Vector3 rotation)
        {
            try
            {
                await _teleportService.TeleportPlayer(position, rotation, true);
            }
            catch (System.Exception e)
            {
                Log.Write(e.ToString(), LogLevel.Error);
            }
        }
        
        private Transform3D _originalInteractorGlobalTransform;

        public override void ApplyValues(Interactable self, double delta)
        {
            
        }

        public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            yield break;
        }

        public bool HandleEscape()
        {
            // Uses the pose saved in InteractionStart, with the basis converted to Euler angles
            // for TeleportPlayer; true is returned unconditionally.
            TeleportPlayerOneShot(_originalInteractorGlobalTransform.Origin, _originalInteractorGlobalTransform.Basis.GetEuler());

            LocalPlayerService.CurrentMovementOverride = null;

            return true;
        }

        public void PerformMovement(Node3D nodeToMove, Node3D nodeToRotate, double delta, MovementInput input)
        {
            // Opposing keys cancel out. Example: sensitivity 1, delta 0.016, right and forward
            // held gives (0.016, 0.016, 0).
            Vector3 translation = new Vector3(
                AsFloat(input.IsMoveRightPressed) - AsFloat(input.IsMoveLeftPressed),
                AsFloat(input.IsMoveUpPressed || input.IsMoveForwardPressed) - AsFloat(input.IsMoveDownPressed || input.IsMoveBackwardPressed),
                0) * (float)delta * _wasdPanSensitivity;
            
            // Puts the player in the reference node's local space so the extents are checked along
            // its axes.
            Vector3 playerPosition = _playerMovementReferencePlane.GlobalTransform.Inverse() * nodeToMove.GlobalPosition;
            
            Vector3 translatedLocalPosition = playerPosition + translation;

            // An axis whose step would leave the rectangle is dropped for the frame, not clamped.
            // Example: extent 0.5, local X 0.49, step 0.016 gives 0.506, so X stays put; a step
            // back inward is still allowed.
            if (Mathf.Abs(translatedLocalPosition.X) > _movementExtents.X)
            {
                translation.X = 0;
            }

            if (Mathf.Abs(translatedLocalPosition.Y) > _movementExtents.Y)
            {
                translation.Y = 0;
            }
            
            // Turns the permitted local target back into world space and subtracts the current
            // position to get a world-space offset.
            Vector3 deltaTranslation = _playerMovementReferencePlane.GlobalTransform * (playerPosition + translation) - nodeToMove.GlobalPosition;
            
            PhysicsDirectSpaceState3D directSpaceState = nodeToMove.GetWorld3D().DirectSpaceState;
            
            // The X, Y and Z parts of the offset go to MoveIfAble in separate calls, in that
            // order.
            LocalPcPlayerInputHelper.MoveIfAble(directSpaceState, nodeToMove, deltaTranslation with
            {
                Y = 0,
                Z = 0
            });
            
            LocalPcPlayerInputHelper.MoveIfAble(directSpaceState, nodeToMove, deltaTranslation with
            {
                X = 0,
                Z = 0
            });
            
            LocalPcPlayerInputHelper.MoveIfAble(directSpaceState, nodeToMove, deltaTranslation with
            {
                X = 0,
                Y = 0
            });

            // Mouse rotation is added to nodeToRotate, not nodeToMove, then clamped.
            Vector3 deltaRotation = LocalPcPlayerInputHelper.GetDefaultDeltaRotationFromMouseDeltaMotion(input.MouseDeltaMovement);

            nodeToRotate.Rotation += deltaRotation;

            LocalPcPlayerInputHelper.ClampRotation(nodeToRotate);
        }

        private static float AsFloat(bool value)
        {
            return value ? 1 : 0;
        }

        public TeleportResolverData Apply(TeleportResolverData teleportData)
        {
            // Every teleport request handled while this constraint is registered comes back marked
            // invalid.
            teleportData.IsValid = false;
            
            return teleportData;
        }
    }
}
