/*
 * Moves a grabbed interactable to its interactor's carry target while keeping two local
 * transforms: an authoritative one owned by the server and a predicted one used by clients.
 * InteractionProcess writes the carry target into whichever transform this peer owns. ApplyValues
 * then puts that state on the node, blending toward the prediction while predicting or resetting
 * it to the server value otherwise, and can shrink the held item toward the interactor. Only the
 * server transform is synchronised, and InteractionInitialize seeds both transforms from the node.
 */
using Godot;
using Godot.Bridge;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Tooltips;
using Syvelio.Player.PC;
using Syvelio.Player.VR;
using System.Collections.Generic;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Interactions
{
    [GlobalClass]
    public partial class GrabInteraction : Common.Interaction, IProvidePcCarryDriver, IProvideVrCarryDriver
    {
        public IActionTooltipsProvider GrabbedActionTooltipsProvider { get; set; }
        
        Transform3D _serverLocalTransform;
        Transform3D _predictedLocalTransform;

        /// <summary>
        /// The server reads and writes the authoritative transform, while clients touch only their
        /// prediction, so client processing never overwrites synchronised state.
        /// </summary>
        public Transform3D TransformPredictedOrServer
        {
            get => Multiplayer.IsServer()
                ? _serverLocalTransform
                : _predictedLocalTransform;
            set
            {
                if (Multiplayer.IsServer())
                    _serverLocalTransform = value;
                else
                    _predictedLocalTransform = value;
            }
        }
        public bool ShrinkWhenGrabbed { get; set; }
        public Transform3D? GrabOffsetOverride { get; set; }

        public void SetTransformPredictedOrServer(Transform3D value) => TransformPredictedOrServer = value;

        public override void InteractionInitialize(Interactable self)
        {
            base.InteractionInitialize(self);

            _serverLocalTransform = self.Transform;
            _predictedLocalTransform = self.Transform;
        }
        public override void InteractionProcess(Interactable self, RemoteInteractor interactor, double delta)
        {
            // CarryTarget is in world space, so it is converted into parent space for use as a
            // local Transform. Orthonormalizing strips scale and skew, and the previous scale is
            // reapplied so grabbing does not resize the item.
            var parentLocalTransform = self.WorldToParentSpace() * interactor.CarryTarget;
            parentLocalTransform = parentLocalTransform.Orthonormalized();
            var oldTransform = TransformPredictedOrServer;
            TransformPredictedOrServer = parentLocalTransform.ScaledLocal(oldTransform.Basis.Scale);
        }
        public override bool IsRequestedBy(RemoteInteractor interactor, Interactable self) => interactor.CarryRequest == self.GetPath();

        const float ShrunkenScale = .4f;
        const float ScaleSmoothRate = 12;

        float _currentScaleMultiplier = 1;

        public override void ApplyValues(Interactable self, double delta)
        {
            //do not use parentlocal
            if (self.IsPredicting)
                self.Transform = _serverLocalTransform.InterpolateWith(_predictedLocalTransform, self.PredictionCoefficient);
            else
            {
                // Outside prediction the prediction is reset to the server value, so the next
                // prediction starts from authoritative state.
                _predictedLocalTransform = _serverLocalTransform;
                self.Transform = _serverLocalTransform;
            }

            var interactor = self.Interactor;
            // With no interactor the multiplier snaps back to 1, so the next grab starts from full
            // size.
            if (interactor != null)
            {
                var targetMultiplier = ShrinkWhenGrabbed ? ShrunkenScale : 1f;
                // This is frame-rate independent exponential smoothing: at 60 fps, delta is about
                // 0.0167, so alpha = 1 - e^-0.2 ≈ 0.18 and the multiplier closes about 18% of the
                // remaining gap each frame.
                var alpha = 1f - Mathf.Exp(-ScaleSmoothRate * (float)delta);
                _currentScaleMultiplier = Mathf.Lerp(_currentScaleMultiplier, targetMultiplier, alpha);
                ScaleTransformRelativeToInteractor(self, interactor, _currentScaleMultiplier);
            }
            else
                _currentScaleMultiplier = 1f;
        }

        public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            yield return new SynchronizableProperty(PropertyName._serverLocalTransform, true, this);
        }

        private static void ScaleTransformRelativeToInteractor(Interactable self, RemoteInteractor interactor, float scaleMultiplier)
        {
            // Scale in interactor-local space to move held items closer/farther from the body.
            var selfRelativeToInteractor = interactor.GlobalTransform.Inverse() * self.GlobalTransform;
            // Scaling in interactor space multiplies both the item's size and its offset from the
            // interactor. At 0.4, an item held 1 m away ends up 0.4 m away at 40% size. The result
            // is then converted back to parent space.
            self.Transform = self.WorldToParentSpace() * interactor.GlobalTransform * selfRelativeToInteractor.Scaled(Vector3.One * scaleMultiplier);
        }

        public virtual IInteractionDriver CreatePcCarryDriver(PcDriverContext context)
        {
            return new PcGrabDriver(context);
        }

        public virtual IInteractionDriver CreateVrCarryDriver(VrDriverContext context)
        {
            return new VrGrabDriver(context);
        }
    }
}
