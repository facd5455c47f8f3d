using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Player.Common;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Common;

public abstract partial class RemoteInteractor : Node3D
{
    [Export]
    public RemotePlayer Player { get; private set; }

    /// <summary>
    /// What the player is asking to carry: an Interactable path.
    /// Synchronized.
    /// </summary>
    [Synchronize(false)]
    public NodePath CarryRequest { get; set; }

    /// <summary>
    /// Where the player wants the carried object to go.
    /// Identity by default.
    /// </summary>
    [Synchronize(false)]
    public Transform3D CarryTarget { get; set; } = Transform3D.Identity;

    /// <summary>
    /// Same idea, channel 2: manipulation. Independent from
    /// <see cref="CarryRequest"/> so a player can manipulate while carrying.
    /// </summary>
    [Synchronize(false)]
    public NodePath ManipulateRequest { get; set; }

    [Synchronize(false)]
    public Transform3D ManipulateTarget { get; set; } = Transform3D.Identity;

    /// <summary>
    /// 0..1: how far the active manipulation has progressed.
    /// </summary>
    [Synchronize(false)]
    public float ManipulateProgress { get; set; }

    /// <summary>
    /// A null path means no request, so clearing a request ends that channel's interaction on the
    /// next server frame.
    /// </summary>
    public bool IsCarrying => CarryRequest != null;
    public bool IsManipulating => ManipulateRequest != null;

    /// <summary>
    /// Start pose of this <see cref="RemoteInteractor"/> and of the interacted object.
    /// </summary>
    [Export]
    public Transform3D InteractorStartTransform;

    [Export]
    public Transform3D InteractableStartTransform;

    /// <summary>
    /// The local interactor when this client owns this interactor; null elsewhere.
    /// </summary>
    public LocalInteractor LocalInteractorIfOwnedByThisClient;

    // Server-side bookkeeping: track the last request path seen on each channel
    // and the Interactable bound to it, so only changes are pushed through.
    private NodePath _serverLastProcessedCarryRequest;
    private Interactable _serverCarriedInteractable;
    private NodePath _serverLastProcessedManipulateRequest;
    private Interactable _serverManipulatedInteractable;

    public override void _Ready()
    {
        base._Ready();
        this.CreateSynchronizer();

        AssertionExceptionCustom.AssertNotNull(this, Player);
        // Only the server reconciles requests, and clients never run _Process here.
        SetProcess(Multiplayer.IsServer());
    }

    public override void _Process(double delta)
    {
        // Each channel passes only the target's origin as the hit position, and its rotation is
        // not used here.
        ProcessChannel(CarryRequest, ref _serverLastProcessedCarryRequest, ref _serverCarriedInteractable, CarryTarget.Origin);
        ProcessChannel(ManipulateRequest, ref _serverLastProcessedManipulateRequest, ref _serverManipulatedInteractable, ManipulateTarget.Origin);
    }

    /// <summary>
    /// Reconciles one request slot (carry or manipulate) with the currently
    /// bound Interactable.
    /// </summary>
    private void ProcessChannel(NodePath currentRequest, ref NodePath lastProcessed, ref Interactable boundInteractable, Vector3 hitPositionSeed)
    {
        // With an unchanged request, the binding is only dropped if the object was freed or
        // another interactor took it. No stop is sent because the object is no longer ours.
        if (currentRequest == lastProcessed)
        {
            if (boundInteractable != null
                && (!GodotObject.IsInstanceValid(boundInteractable) || boundInteractable.Interactor != this))
            {
                boundInteractable = null;
            }
            return;
        }

        // The request is recorded before the lookup, so a missing or disabled node is retried only
        // after the request changes.
        lastProcessed = currentRequest;

        if (boundInteractable != null
            && GodotObject.IsInstanceValid(boundInteractable)
            && boundInteractable.Interactor == this)
        {
            boundInteractable.ServerStopInteraction(GlobalTransform);
        }
        boundInteractable = null;

        if (currentRequest is not null)
        {
            var node = GetTree().Root.GetNodeOrNull<Interactable>(currentRequest);

            // A node whose Interactor is already this one is skipped.
            if (node != null && node.Enabled && node.Interactor != this)
            {
                node.StartInteraction(GetPath(), GlobalTransform, hitPositionSeed);
                boundInteractable = node;
            }
        }
    }

    protected static bool IsSocketedToLockedSocket(Interactable interactable)
    {
        // True only when the constraint is a Socket that is disabled.
        return interactable.Constraint is Socket socket && !socket.Enabled;
    }
}
