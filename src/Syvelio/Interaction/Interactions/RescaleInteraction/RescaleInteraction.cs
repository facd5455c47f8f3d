/*
 * Lets players resize the owning 3D node by manipulating any of its handle interactables, mapping
 * the interactor's manipulate progress (0 to 1) linearly onto a scale between the exported minimum
 * and maximum. A handle marks itself active on start and clears that on stop, and each frame the
 * active interactor's progress sets a target scale. The current scale eases toward the target, is
 * clamped, and is applied uniformly: on the server through the grab interaction's transform, on
 * clients directly on the node. The target scale is registered for synchronisation, and handles
 * use this node for hover tooltips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Godot.Bridge;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Tooltips;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Interactions.RescaleInteraction
{
    [GlobalClass]
    public partial class RescaleInteraction : Node, ISynchronizable, IActionTooltipsProvider
    {
        public const string HandleGroup = "rescalable_handles";

        [Export] private bool _enabled = true;
        [Export] private Vector3 _boundCenter;
        [Export] private float _minScale = 1.0f;
        [Export] private float _maxScale = 5.0f;
        [Export] private Interactable[] _rescalableHandles;
        [Export] private GrabInteraction _grabInteraction;

        private float _targetScale;
        private float _currentScale;
        private Node3D _rootNode;
        private Interactable _interactedHandle;
        private readonly IActionTooltips GenericDriveHoverTooltips = new SimpleActionTooltips(new TranslatedTooltipData("INTERACTABLE_TOOLTIP_HOLD_PRIMARY_TO_RESCALE"), null, null); // TRANSLATION KEY

        public Vector3 BoundCenter => _boundCenter;
        public float MinScale => _minScale;
        public float MaxScale => _maxScale;
        public IActionTooltips DesiredTooltips => GenericDriveHoverTooltips;

        // Called when the node enters the scene tree for the first time.
        [SuppressMessage("ReSharper", "AccessToDisposedClosure")]
        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, _rescalableHandles);
            AssertionExceptionCustom.AssertNotNull(this, _grabInteraction);

            // Scaling acts on the scene owner, so a non-Node3D owner stops setup here.
            _rootNode = Owner as Node3D ?? throw new NullReferenceException("RescaleInteraction: Root Node cannot be null.");
            // Only X is read, so a non-uniform starting scale is flattened to its X component.
            _targetScale = _rootNode.Scale.X;
            _currentScale = _rootNode.Scale.X;

            foreach (var handle in _rescalableHandles)
            {
                handle.AddToGroup(HandleGroup, false);
                // Each lambda captures its own loop variable, so the started handle becomes the
                // active one.
                handle.OnStart += () => HandleOnStart(handle);
                handle.OnStop += HandleOnStop;
                handle.HoveredActionTooltipsProvider = this;
            }

            SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
        }

        public override void _Process(double delta)
        {
            if (!_enabled || _rootNode == null)
                return;
            // While the root itself is held by an interactor, resizing pauses and neither scale
            // changes.
            if (_rootNode is Interactable { Interactor: not null })
                return;

            if (_interactedHandle?.Interactor is { } interactor)
            {
                _targetScale = ScaleFromProgress(interactor.ManipulateProgress);
            }

            // Frame-rate independent easing: at delta 1/60, weight = 1 - e^(-0.333) ≈ 0.28 of the
            // remaining gap per frame.
            var weight = 1 - Mathf.Exp(-(float)delta * 20);
            _currentScale = Mathf.Clamp(
                Mathf.Lerp(_currentScale, _targetScale, weight),
                _minScale,
                _maxScale);

            UpdateScale(_currentScale);
        }

        private void HandleOnStart(Interactable handle)
        {
            _interactedHandle = handle;
        }

        private void HandleOnStop()
        {
            _interactedHandle = null;
        }

        public bool IsHandle(Interactable interactable)
        {
            return Array.IndexOf(_rescalableHandles, interactable) >= 0;
        }

        public float ScaleFromProgress(float progress)
        {
            // With min 1 and max 5, progress 0.25 gives 2; progress outside 0..1 is clamped first.
            return Mathf.Lerp(_minScale, _maxScale, Mathf.Clamp(progress, 0, 1));
        }

        public float ProgressFromScale(float scale)
        {
            // Inverse of ScaleFromProgress: scale 3 with range 1..5 gives 0.5, and out-of-range
            // scales return 0 or 1.
            return Mathf.InverseLerp(_minScale, _maxScale, Mathf.Clamp(scale, _minScale, _maxScale));
        }

        private void UpdateScale(float scale)
        {
            if (_rootNode == null) return;

            // The server writes through the grab interaction's transform; clients set Scale
            // directly.
            if (Multiplayer.IsServer())
            {
                _grabInteraction.TransformPredictedOrServer = ScaleTransform(_grabInteraction.TransformPredictedOrServer, scale);
            }
            else
            {
                _rootNode.Scale = new Vector3(scale, scale, scale);
            }
        }

        private static Transform3D ScaleTransform(Transform3D transform, float scale)
        {
            var scaleVector = new Vector3(scale, scale, scale);
            // Keeping only the rotation drops any earlier scale or shear before the uniform scale
            // is applied.
            transform.Basis = new Basis(transform.Basis.GetRotationQuaternion())
                .Scaled(scaleVector);

            return transform;
        }

        /// <summary>
        /// Only the target is synchronised; each peer eases its own current scale toward it.
        /// </summary>
        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties() => new[]
        {
            new SynchronizableProperty(nameof(_targetScale), false, this),
        };
    }
}
