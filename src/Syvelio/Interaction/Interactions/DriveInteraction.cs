/*
 * Tracks a 0 to 1 drive progress with two values: an authoritative server value and a client-side
 * predicted value. Each process tick copies the interactor's ManipulateProgress through the
 * clamping property. On the server that also emits ProgressChanged, while clients only move their
 * prediction, which is realigned to the server value on start or by ResetPredictedValues. Any peer
 * can ask the server by RPC to glide toward a target, and the server advances it in post-process.
 * Only _serverProgress is offered for synchronisation.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Player.PC;
using Syvelio.Player.VR;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Interactions;

public abstract partial class DriveInteraction : Interaction.Common.Interaction, IProvidePcManipulateDriver, IProvideVrManipulateDriver
{
    [Export(PropertyHint.Range, "0,1")]
    private float _initialProgress;

    /// <summary>
    /// At 0.01/3 per pixel, 300 pixels of mouse travel cover the whole 0 to 1 range.
    /// </summary>
    protected const float MouseProgressPerPixel = 0.01f / 3f;

    private float _serverProgress;
    /// <summary>
    /// Only clients read this; on the server the property getter returns _serverProgress instead.
    /// </summary>
    private float _predictedProgress;

    private const float AutoMoveSpeed = 2.0f; // per second
    private float? _autoMoveTarget;

    [Signal]
    public delegate void ProgressChangedEventHandler(float progress);

    public abstract void ApplyMouseDelta(Interactable self, RemoteInteractor interactor, Vector2 mouseDelta, MouseEngagementContext context);

    public abstract void ApplyHandDelta(Interactable self, RemoteInteractor interactor, Transform3D previousHandPose, Transform3D currentHandPose);


    public float ProgressPredictedOrServer
    {
        get => Multiplayer.IsServer() ? _serverProgress : _predictedProgress;
        // Both branches clamp, so a value of 1.4 is stored as 1 and -0.2 as 0.
        set
        {
            if (Multiplayer.IsServer())
            {
                _serverProgress = Mathf.Clamp(value, 0, 1);
                EmitSignalProgressChanged(_serverProgress);
            }
            else
            {
                _predictedProgress = Mathf.Clamp(value, 0, 1);
            }
        }
    }

    public void SetProgressPredictedOrServer(float value)
    {
        ProgressPredictedOrServer = value;
    }

    protected void ResetPredictedValues()
    {
        _predictedProgress = _serverProgress;
    }

    public override void InteractionInitialize(Interactable self)
    {
        base.InteractionInitialize(self);
        _predictedProgress = _serverProgress = _initialProgress;
    }

    protected override void InteractionStart(Interactable self, Transform3D interactorGlobalTransform, Vector3 hitGlobalPosition)
    {
        base.InteractionStart(self, interactorGlobalTransform, hitGlobalPosition);
        // Starting a new interaction cancels any glide still under way.
        _autoMoveTarget = null;
        var interactor = self.Interactor;
        if (interactor != null)
        {
            // Seeding ManipulateProgress with the server value makes the first InteractionProcess
            // tick continue from the current progress.
            interactor.ManipulateProgress = _serverProgress;
        }
        if (!Multiplayer.IsServer())
        {
            _predictedProgress = _serverProgress;
        }
    }

    public override void InteractionProcess(Interactable self, RemoteInteractor interactor, double delta)
    {
        ProgressPredictedOrServer = interactor.ManipulateProgress;
    }

    protected float GetInterpolatedProgress(Interactable self)
    {
        // A coefficient of 0 gives the server value and 1 the predicted one; with server 0.2,
        // predicted 0.6 and coefficient 0.5 the result is 0.4.
        return Mathf.Lerp(_serverProgress, _predictedProgress, self.PredictionCoefficient);
    }

    public void RequestAutoMoveToExtreme(float targetProgress)
    {
        // Peer id 1 is the server in Godot's high-level multiplayer.
        RpcId(1, MethodName.AutoMoveToExtremeOnServer, targetProgress);
    }
    
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void AutoMoveToExtremeOnServer(float targetProgress)
    {
        // CallLocal makes this run on the caller too, so non-authority peers must return here.
        if (!IsMultiplayerAuthority()) return;

        _autoMoveTarget = Mathf.Clamp(targetProgress, 0, 1);
    }
    
    public override bool RequiresHighFrequencyReplication => _autoMoveTarget is not null;

    public override void InteractionPostProcess(Interactable self, double delta)
    {
        if (!Multiplayer.IsServer() || _autoMoveTarget is not {} target) return;

        // At 2 per second with a delta of 0.016, progress moves at most 0.032 per frame, so
        // crossing the full range takes half a second.
        ProgressPredictedOrServer = Mathf.MoveToward(_serverProgress, target, AutoMoveSpeed * (float)delta);

        // Clearing the target stops the glide and turns RequiresHighFrequencyReplication back off.
        if (Mathf.IsEqualApprox(_serverProgress, target))
        {
            _autoMoveTarget = null;
        }
    }

    public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield return new SynchronizableProperty(PropertyName._serverProgress, true, this);
    }

    public IInteractionDriver CreatePcManipulateDriver(PcDriverContext context)
    {
        return new PcDriveDriver(context);
    }
    
    public IInteractionDriver CreateVrManipulateDriver(VrDriverContext context)
    {
        return new VrDriveDriver(context);
    }
}
