/*
 * Mirrors the local PC player's synced state onto this remote player, but only when the registered
 * sync source is the PC variant; otherwise both overrides do nothing. MatchLocalPlayerProperties
 * copies the head transform, laser visibility and interactor transform.
 * ConnectLocalPlayerProperties links the local interactor and this interaction point in both
 * directions.
 */
using Godot;
using Syvelio.UI.Pointer;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Player.Common;

namespace Syvelio.Player.PC;

public partial class RemotePcPlayer : RemotePlayer
{
    [Export]
    private RemoteLaserPointer? _laserPointer;
    [Export]
    private RemoteInteractor? _interactionPoint;

    protected override void MatchLocalPlayerProperties()
    {
        AssertionExceptionCustom.AssertNotNull(this, _laserPointer);
        AssertionExceptionCustom.AssertNotNull(this, _interactionPoint);
        if (LocalPlayerService.LocalPlayerSyncDataSource is LocalPcPlayerSyncedProperties localPlayerSyncDataSource)
        {
            GlobalTransform = localPlayerSyncDataSource.HeadGlobalTransform;
            _laserPointer!.ShowRemoteLaserPointer = localPlayerSyncDataSource.ShowRemoteLaserPointer;
            _interactionPoint!.GlobalTransform = localPlayerSyncDataSource.LocalInteractor.GetInteractorGlobalTransform();
        }
    }

    protected override void ConnectLocalPlayerProperties()
    {
        AssertionExceptionCustom.AssertNotNull(this, _interactionPoint);
        if (LocalPlayerService.LocalPlayerSyncDataSource is LocalPcPlayerSyncedProperties localPlayerSyncDataSource)
        {
            localPlayerSyncDataSource.LocalInteractor.RemoteInteractor = _interactionPoint!;
            _interactionPoint!.LocalInteractorIfOwnedByThisClient = localPlayerSyncDataSource.LocalInteractor;
        }
    }

    /// <summary>
    /// The node itself serves as the head, since its global transform is the one set from
    /// HeadGlobalTransform.
    /// </summary>
    public override Node3D GetHead() => this;
}
