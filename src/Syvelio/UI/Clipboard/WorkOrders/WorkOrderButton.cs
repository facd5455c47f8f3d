/*
 * When an interaction starts, only the multiplayer authority reads the interactor's player user id
 * and sends an RPC. CallLocal makes that RPC also run on the authority, and each peer that has a
 * local player asks the work order service to activate the exported metadata for that user. The
 * services are fetched in _Ready, so the RPC depends on _Ready having run first.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions;
using MultiplayerApi = Godot.MultiplayerApi;

namespace Syvelio.UI.Clipboard.WorkOrders;

/// <summary>
/// Button interaction that activates a work order for the interacting user.
/// </summary>
[GlobalClass]
public partial class WorkOrderButton : ButtonInteraction
{
    [Export] private WorkOrderMetadata _workOrderMetadata;

    private IWorkOrderService _workOrderService;
    private IPlatformInfo _platformInfo;

    /// <inheritdoc />
    public override void _Ready()
    {
        this.AssertNotNull(_workOrderMetadata);

        _workOrderService = AppServiceLocator.Get<IWorkOrderService>();
        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();
    }

    /// <inheritdoc />
    protected override void InteractionStart(Interactable self, Transform3D interactorGlobalTransform, Vector3 hitGlobalPosition)
    {
        base.InteractionStart(self, interactorGlobalTransform, hitGlobalPosition);

        // Other peers stop after the base handling, so only the authority sends the activation
        // RPC.
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        var userId = self.Interactor?.Player?.UserId;
        // The id is null when there is no interactor or no player, and then no RPC is sent.
        if (userId != null)
        {
            Rpc(MethodName.ActivateWorkOrderForUser, userId);
        }
    }

    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void ActivateWorkOrderForUser(string userId)
    {
        // Peers without a local player skip activation entirely.
        if (!_platformInfo.HasLocalPlayer)
        {
            return;
        }
        _workOrderService.Activate(_workOrderMetadata, userId);
    }
}
