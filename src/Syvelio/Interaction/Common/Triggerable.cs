/*
 * Adds a synchronised triggered flag to a grabbable object. A client's matching button press is
 * sent by RPC to peer 1, where the authority sets the flag only if the request names the
 * interactor holding the object. Stopping the interaction clears the flag. The PC and VR carry
 * drivers route input into ClientTryTrigger.
 */
#region

using Godot;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Interactions;
using Syvelio.Player.VR;
using Syvelio.Synchronisation;

#endregion

namespace Syvelio.Interaction.Common;

public partial class Triggerable : GrabInteraction
{
    [Synchronize(false)] public bool IsTriggered { get; private set; }

    [Export]
    protected InputActionTypes ActivationButtons =
        InputActionTypes.VrAXClick | InputActionTypes.PcPrimary;

    public override void _Ready()
    {
        base._Ready();
        OnStop += TriggerStop;
        this.CreateSynchronizer();
    }


    protected override void InteractionStopServer(Interactable self,
        Transform3D? interactorTransformAtTriggerRelease)
    {
        base.InteractionStopServer(self, interactorTransformAtTriggerRelease);
        IsTriggered = false;
    }
    
    public override IInteractionDriver CreatePcCarryDriver(PcDriverContext context)
    {
        return new PcTriggerableDriver(context, this);
    }

    public override IInteractionDriver CreateVrCarryDriver(VrDriverContext context)
    {
        return new VrTriggerableDriver(context, this);
    }

    protected virtual void TriggerStop()
    {
        IsTriggered = false;
    }

    protected virtual void TriggerStart()
    {
        IsTriggered = true;
    }

    public bool ClientTryTrigger(InputActionTypes button, bool pressed, RemoteInteractor remote,
        bool isPlacing)
    {
        if (isPlacing)
        {
            return false;
        }

        // HasAny matches on any shared flag, so either default button counts, and releases are
        // forwarded too with pressed false.
        if (button.HasAny(ActivationButtons))
        {
            // Peer 1 is the server, and sending the interactor path lets it check who pressed.
            RpcId(1, MethodName.RequestTriggeredOnServer, pressed, remote.GetPath());
            return true;
        }

        return false;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void RequestTriggeredOnServer(bool isTriggered, NodePath remoteInteractor)
    {
        // CallLocal also runs this on the calling peer, so only the authority goes on.
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        // A press from an interactor that is not the current holder is dropped.
        if (Interactable?.Interactor?.GetPath() == remoteInteractor)
        {
            IsTriggered = isTriggered;
        }
    }
}
