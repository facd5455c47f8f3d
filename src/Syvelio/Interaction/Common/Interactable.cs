/*
 * Manages an object that a remote interactor can grab and move, and keeps its interaction state
 * replicated between server and clients. `_Ready` collects the child Interaction nodes, makes the
 * first one active and builds a synchronizer from this node's properties and those of every
 * collected interaction. The server owns the interactor and constraint paths, which clients
 * receive by replication. A client that starts an interaction itself records a predicted
 * interactor and keeps simulating it locally. Each frame, `_Process` drives the active interaction
 * and the constraint, drops predictions the server has not confirmed, and switches between
 * per-frame and idle replication.
 */
using System.Linq;
using System.Collections.Generic;
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Interaction.Tooltips;
using Syvelio.Synchronisation;
using Syvelio.Physics;

namespace Syvelio.Interaction.Common
{
    [GlobalClass]
    public partial class Interactable : Highlightable3D, ISynchronizable
    {
        // Replication interval for non-predicted properties
        private double _replicationIntervalWhenIdle;
        private const float MeanReplicationIntervalWhenIdle = 1f; // Do not change within a session
        private const double ReplicationIntervalWhenInteracting = 0; // Send every frame while interacting
        private const float PredictionDecaySeconds = 0.5f;

        public Array<Socket> NearbySockets = [];
        private Array<Interaction> _interactions = [];
        public float EstimatedSize { get; private set; }

        /// <summary>
        /// The currently active interaction.
        /// This is networked indirectly by iterating through <see cref="_interactions"/>.
        /// </summary>
        public Interaction Interaction { get; private set; }
        /// <summary>
        /// Replicated as an index because the Interaction object itself cannot be sent.
        /// </summary>
        private int CurrentInteractionIndex
        {
            // Returns -1 when there is no active interaction. The setter ignores out-of-range
            // indices, so a replicated bad value leaves the current interaction unchanged. A
            // replicated change swaps interactions as TryChangeInteraction does.
            get => Interaction != null ? _interactions.IndexOf(Interaction) : -1;
            set
            {
                // Changing to the same interaction does nothing, so repeated replication of an
                // unchanged index does not reinitialise it.
                if (value >= 0 && _interactions.Count > value && _interactions[value] != Interaction)
                {
                    Interaction?.InteractionUninitialize(this);
                    Interaction = _interactions[value];
                    Interaction.InteractionInitialize(this);
                }
            }
        }
        
        /// <summary>
        /// Is streaming currently enabled for this interactable?
        /// </summary>
        [Export] public bool Enabled { get; set; } = true;

        /// <summary>
        /// The <see cref="RemoteInteractor"/> who is currently interacting with this interactable.
        /// </summary>
        private RemoteInteractor _predictedInteractor;

        // Currently only true on the server
        private bool _hasAuthority;
        /// <summary>
        /// Both coefficients are stored unclamped and only clamped when read. A value above 1
        /// therefore keeps the clamped value at 1 for a while before it starts falling toward 0.
        /// </summary>
        private float _predictionCoefficientUnclamped;
        public float PredictionCoefficient => Mathf.Clamp(_predictionCoefficientUnclamped, 0, 1);
        private float _startingValuesPredictionCoefficientUnclamped;
        public float StartingValuesPredictionCoefficient => Mathf.Clamp(_startingValuesPredictionCoefficientUnclamped, 0, 1);

        private NodePath _interactorNodePath;
        private NodePath InteractorNodePath
        {
            get => _interactorNodePath;
            set
            {
                _interactorNodePath = value;
                // The path is resolved from the scene root, so a path that names no
                // RemoteInteractor on this peer leaves Interactor null.
                Interactor = value != null
                    ? GetTree().Root.GetNodeOrNull<RemoteInteractor>(value)
                    : null;
            }
        }
        public RemoteInteractor Interactor { get; private set; }
        private NodePath _constraintNodePath;
        private NodePath ConstraintNodePath
        {
            get => _constraintNodePath;
            set
            {
                _constraintNodePath = value;
                // The signal fires on every assignment, including one that sets the same path
                // again or sets null.
                Constraint = ConstraintNodePath != null
                    ? GetTree().Root.GetNodeOrNull<IConstraint>(ConstraintNodePath)
                    : null;
                EmitSignalOnConstraintChanged();
            }
        }
        public IConstraint Constraint { get; private set; }
        public bool IsPredicting => PredictionCoefficient > 0;
        
        [Signal] public delegate void OnStartEventHandler();
        [Signal] public delegate void OnStopEventHandler();
        [Signal] public delegate void OnConstraintChangedEventHandler();

        public ITooltipData HoverTooltip { get; set; }
        public IActionTooltipsProvider HoveredActionTooltipsProvider { get; set; }
        
        private IAppEventService _appEventService;

        // Replication
        private MultiplayerSynchronizer _synchronizer;

        public override void _EnterTree()
        {
            base._EnterTree();

            CollisionLayer |= Layers.Interactable;
        }

        public override void _Ready()
        {
            // Each instance draws its own idle interval once, so idle replication of many
            // interactables is spread over different frames.
            _replicationIntervalWhenIdle = new RandomNumberGenerator().RandfRange(0.952380952f, 1.05f);
            base._Ready();
            _appEventService = AppServiceLocator.Get<IAppEventService>();
            _hasAuthority = IsMultiplayerAuthority();

            // Initialize interactions
            foreach (var interaction in GetChildren(false).OfType<Interaction>().Where(GodotObject.IsInstanceValid))
            {
                _interactions.Add(interaction);
            }

            // This is the first valid child interaction, which is also `_interactions[0]` when any
            // exists.
            Interaction = GetChildren(false)
                .OfType<Interaction>()
                .Where(GodotObject.IsInstanceValid)
                .FirstOrDefault();
            
            Interaction?.InteractionInitialize(this);
            
            // Networking
            _synchronizer = SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());

            EstimatedSize = EstimateSize();
        }

        private float EstimateSize()
        {
            // Only the first CollisionShape3D child is measured. Without one, or with a shape type
            // not handled below, the size is 0.
            var collisionShape = GetChildren(false)
                .OfType<CollisionShape3D>()
                .FirstOrDefault();

            if (collisionShape == null) return 0f;
            
            var shape = collisionShape.Shape;
            var scale = collisionShape.Scale;

            switch (shape)
            {
                case BoxShape3D boxShape:
                    // Returns the largest scaled edge, e.g. Size (1,2,1) with Scale (1,1,3) gives
                    // (1,2,3) and so 3.
                    return MaxAxis(scale * boxShape.Size);
                case CapsuleShape3D capsuleShape:
                {
                    // Compares the radius scaled by the larger horizontal scale with the height
                    // scaled by Y, and takes the larger value.
                    return Mathf.Max(capsuleShape.Radius * Mathf.Max(scale.X, scale.Z),
                        capsuleShape.Height * scale.Y);
                }
                case CylinderShape3D cylinderShape:
                {
                    return Mathf.Max(cylinderShape.Radius * Mathf.Max(scale.X, scale.Z),
                        cylinderShape.Height * scale.Y);
                }
                case SphereShape3D sphereShape:
                {
                    // This is the diameter scaled by the largest axis, e.g. radius 0.5 with Scale
                    // (1,2,1) gives 2.
                    return sphereShape.Radius * 2f * MaxAxis(scale);
                }
                default:
                    return 0f;
            }
        }

        private static float MaxAxis(Vector3 vector3)
        {
            return Mathf.Max(vector3.X, Mathf.Max(vector3.Y, vector3.Z));
        }

        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            yield return new SynchronizableProperty(PropertyName.InteractorNodePath, false, this);
            yield return new SynchronizableProperty(PropertyName.ConstraintNodePath, false, this);
            yield return new SynchronizableProperty(PropertyName.Enabled, false, this);
            yield return new SynchronizableProperty(PropertyName.Visible, false, this);
            yield return new SynchronizableProperty(PropertyName.CurrentInteractionIndex, false, this);

            foreach (var interaction in _interactions)
            { 
                foreach (var propertyInfo in interaction.GetSynchronizableProperties())
                {
                    yield return propertyInfo;
                }
            }
        }


        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        public override void _Process(double delta)
        {
            // Both coefficients fall by 1 per PredictionDecaySeconds, e.g. delta 0.05 s subtracts
            // 0.1.
            float deltaFraction = (float)delta / PredictionDecaySeconds;
            _predictionCoefficientUnclamped -= deltaFraction;
            _startingValuesPredictionCoefficientUnclamped -= deltaFraction;

            // Handles an interactor node that was freed while still referenced. The server ends
            // the interaction, while a client only drops its own prediction and waits for the path
            // to be replicated.
            if (Interactor != null && !GodotObject.IsInstanceValid(Interactor))
            {
                if (_hasAuthority)
                {
                    ServerStopInteraction();
                }
                else
                {
                    _appEventService.OnInteractionEnd(_predictedInteractor);
                    _predictedInteractor = null;
                }
            }

            if (Enabled)
            {
                if (_hasAuthority)
                {
                    // Process the current interaction locally, for collision correction
                    if (Interactor != null)
                    {
                        ProcessInteraction(Interactor, delta);
                    }
                }
                else
                {
                    // Process the current interaction for remote simulation, for collision correction
                    if (_predictedInteractor != null)
                    {
                        ProcessInteraction(_predictedInteractor, delta);
                    }
                }
            }

            // Transfer control of the interactable from uninvolved clients to the server
            if (!_hasAuthority)
            {
                var predictedInteractor = _predictedInteractor;
                if (predictedInteractor != null)
                {
                    // Once the starting-values coefficient has decayed below 0, the server has had
                    // a round trip plus the decay time to confirm. If the replicated Interactor
                    // still differs, the prediction is treated as wrong.
                    var predictedWrongInteractor =
                        _startingValuesPredictionCoefficientUnclamped < 0
                        && predictedInteractor != Interactor;
                    // The prediction also ends as soon as the active interaction no longer reports
                    // a request from the predicted interactor.
                    if (Interaction?.IsRequestedBy(predictedInteractor, this) != true || predictedWrongInteractor)
                    {
                        _appEventService.OnInteractionEnd(_predictedInteractor);
                        _predictedInteractor = null;
                    }
                }
            }

            // This order applies interaction values before the constraint, so the constraint gets
            // the last say on the transform each frame.
            Interaction?.InteractionPostProcess(this, delta);
            Interaction?.ApplyValues(this, delta);
            Constraint?.ConstrainInteractable(this, delta);

            // Operator precedence makes this (Enabled and interacting) or an interaction that asks
            // for high frequency. A disabled interactable can therefore still replicate every
            // frame.
            var replicateAtHighFrequency = Enabled
                                           && Interactor != null
                                           || Interaction?.RequiresHighFrequencyReplication == true;
            
            _synchronizer.ReplicationInterval = replicateAtHighFrequency
                ? ReplicationIntervalWhenInteracting
                : _replicationIntervalWhenIdle;
        }

        private void ProcessInteraction(RemoteInteractor remoteInteractor, double delta)
        {
            Interaction?.InteractionProcess(this, remoteInteractor, delta);
            
            // Only a client simulating its own locally controlled interactor refreshes the
            // prediction, and only while that interactor still requests this interaction.
            if (!_hasAuthority && remoteInteractor.IsMultiplayerAuthority())
            {
                if (Interaction?.IsRequestedBy(remoteInteractor, this) == true)
                {
                    // The refresh covers one round trip plus the decay window. For example, a 0.1
                    // s round trip gives 1.2, which stays clamped at 1 for 0.1 s and then reaches
                    // 0 after another 0.5 s.
                    _predictionCoefficientUnclamped = 1 + GetLastRoundTripTimeSeconds() / PredictionDecaySeconds;
                }
            }
        }

        private float GetLastRoundTripTimeSeconds()
        {
            if (_hasAuthority)
            {
                return 0;
            }

            // Returns 0 for non-ENet peers, so prediction then lasts only the decay window.
            if (Multiplayer?.MultiplayerPeer is not ENetMultiplayerPeer multiplayerPeer)
            {
                return 0;
            }
            
            // Note that this will very likely give an incorrect result on the server
            return (float)(multiplayerPeer.GetPeer(1).GetStatistic(ENetPacketPeer.PeerStatistic.LastRoundTripTime) / 1_000f);
        }

        public void StartInteractionLocallyPredicted(RemoteInteractor interactor, Transform3D interactorGlobalTransform, Vector3 hitPosition)
        {
            // The server never predicts, because it already owns the authoritative interactor.
            if (_hasAuthority) return;

            // `_predictedInteractor` is set before StartInteraction runs, so the final check there
            // lets the interaction start on the client.
            _predictedInteractor = interactor;
            _appEventService.OnInteractionStart(_predictedInteractor);
            StartInteraction(interactor.GetPath(), interactorGlobalTransform, hitPosition);
        }

        public void StartInteraction(NodePath remoteInteractor, Transform3D interactorGlobalTransform, Vector3 hitPosition)
        {
            if (_hasAuthority)
            {
                // A new interactor replaces the current one, and the full stop path runs first,
                // including socket snapping.
                if (Interactor != null)
                {
                    ServerStopInteraction();
                }
                
                InteractorNodePath = remoteInteractor;
                EmitSignalOnStart();

                foreach (var group in GetGroups())
                {
                    // Calls VisualiseSocket on every node in each group this interactable belongs
                    // to.
                    GetTree().CallGroup(group, Socket.MethodName.VisualiseSocket, true);
                }

                _appEventService.OnInteractionStart(Interactor);
            }
            else
            {
                _startingValuesPredictionCoefficientUnclamped = 1 + GetLastRoundTripTimeSeconds() / PredictionDecaySeconds;
            }
            
            // On a client with neither a replicated nor a predicted interactor, nothing is
            // started.
            if (Interactor != null || _predictedInteractor != null)
            {
                Interaction?.StartInteraction(this, interactorGlobalTransform, hitPosition);
            }
        }
        
        public void ServerStopInteraction(Transform3D? interactorTransformAtTriggerRelease = null)
        {
            // Only the server stops interactions, and only when one is active.
            if (!_hasAuthority || Interactor == null)
            {
                return;
            }
            _appEventService.OnInteractionEnd(Interactor);

            Interaction?.StopInteraction(this, interactorTransformAtTriggerRelease);
            InteractorNodePath = null;
            EmitSignalOnStop();

            foreach (var group in GetGroups())
            {
                GetTree().CallGroup(group, Socket.MethodName.VisualiseSocket, false);
            }

            // Chooses the nearest active, unoccupied socket from NearbySockets. On equal distance
            // the earlier socket wins because the comparison is strict. With no candidate, nothing
            // is socketed.
            float minDistance = float.MaxValue;
            Socket closestSocket = null;
            foreach (var socket in NearbySockets)
            {
                var dist = GlobalPosition.DistanceTo(socket.GlobalPosition);
                if (socket.Active && dist < minDistance && !socket.HasSocketedInteractable)
                {
                    closestSocket = socket;
                    minDistance = dist;
                }
            }

            closestSocket?.ServerSocketInteractable(this);
        }

        public Transform3D ParentToWorldSpace()
        {
            // Without a Node3D parent, the identity transform is used, so parent space equals
            // world space.
            return GetParentNode3D()?.GlobalTransform ?? Transform3D.Identity;
        }

        public Transform3D WorldToParentSpace()
        {
            return ParentToWorldSpace().Inverse();
        }

        public void Constrain(NodePath constraint)
        {
            ConstraintNodePath = constraint;
        }

        public void Unconstrain()
        {
            ConstraintNodePath = null;
        }

        public void Unconstrain(NodePath constraint)
        {
            // Clears the constraint only if it is still the given one, so a constraint that has
            // since been replaced is left alone.
            if (ConstraintNodePath == constraint)
            {
                ConstraintNodePath = null;
            }
        }

        public bool TryChangeInteraction<T>() where T : Interaction
        {
            // Picks the first interaction of type T in child order. Unlike the index setter, it
            // uninitialises and reinitialises even when that interaction is already active.
            foreach (var interaction in _interactions)
            {
                if (interaction is not T) continue;

                if (Interaction != null)
                {
                    Interaction.InteractionUninitialize(this);
                }

                Interaction = interaction;
                Interaction.InteractionInitialize(this);
                return true;
            }

            // This means that the interaction was not used
            return false;
        }

        public bool IsInteraction<T>() where T : Interaction
        {
            return Interaction is T;
        }

        public RemoteInteractor GetPredictedInteractor()
        {
            return _predictedInteractor;
        }
    }
}
