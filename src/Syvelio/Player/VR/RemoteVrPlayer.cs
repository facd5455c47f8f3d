/*
 * Mirrors a local VR player's synced state onto this remote avatar: the pose of the origin, head,
 * body and hands, laser pointer visibility, hand animation values and interactor transforms. Both
 * overridden hooks act only when LocalPlayerService.LocalPlayerSyncDataSource is a
 * LocalVrPlayerSyncedProperties, and otherwise do nothing. MatchLocalPlayerProperties copies
 * values on each call. ConnectLocalPlayerProperties links the local and remote interactors in both
 * directions and pairs the remote socket ghost groups with the local ones by index.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Player.Common;
using Syvelio.Player.VR.Avatar;
using Syvelio.UI.Pointer;

namespace Syvelio.Player.VR;

public partial class RemoteVrPlayer : RemotePlayer
{
    [Export] private Node3D _playerOrigin;
    [Export] private Node3D _head;
    [Export] private Node3D _body;
    [Export] private Node3D _leftHand;
    [Export] private Node3D _rightHand;
    [Export] private RemoteLaserPointer _leftLaserPointer;
    [Export] private RemoteLaserPointer _rightLaserPointer;
    [Export] private RemoteXrAvatarHandAnimator _remoteLeftHandAnimator;
    [Export] private RemoteXrAvatarHandAnimator _remoteRightHandAnimator;
    [Export] private RemoteInteractor _leftInteractionPoint;
    [Export] private RemoteInteractor _rightInteractionPoint;
    [Export] private Array<RemoteXrSocketGhostGroup> _remoteXrSocketGhostGroups;
    

    /// <summary>
    /// Runs base._Ready() first, then asserts that every exported reference is assigned, so a
    /// missing link in the scene fails here rather than partway through a sync.
    /// </summary>
    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _playerOrigin);
        AssertionExceptionCustom.AssertNotNull(this, _head);
        AssertionExceptionCustom.AssertNotNull(this, _body);
        AssertionExceptionCustom.AssertNotNull(this, _leftHand);
        AssertionExceptionCustom.AssertNotNull(this, _rightHand);
        AssertionExceptionCustom.AssertNotNull(this, _leftLaserPointer);
        AssertionExceptionCustom.AssertNotNull(this, _rightLaserPointer);
        AssertionExceptionCustom.AssertNotNull(this, _remoteLeftHandAnimator);
        AssertionExceptionCustom.AssertNotNull(this, _remoteRightHandAnimator);
        AssertionExceptionCustom.AssertNotNull(this, _leftInteractionPoint);
        AssertionExceptionCustom.AssertNotNull(this, _rightInteractionPoint);
        AssertionExceptionCustom.AssertNotNull(this, _remoteXrSocketGhostGroups);
    }

    /// <summary>
    /// Assigns global transforms, so each node ends at the local pose whatever its parent, unless a
    /// parent is moved by a later assignment; the origin is written first for that reason.
    /// </summary>
    protected override void MatchLocalPlayerProperties()
    {
        AssertionExceptionCustom.AssertNotNull(this, _leftInteractionPoint);
        AssertionExceptionCustom.AssertNotNull(this, _rightInteractionPoint);
        AssertionExceptionCustom.AssertNotNull(this, _leftLaserPointer);
        AssertionExceptionCustom.AssertNotNull(this, _rightLaserPointer);

        // A null or non-VR data source fails this pattern match, so nothing is copied on that
        // call.
        if (LocalPlayerService.LocalPlayerSyncDataSource is LocalVrPlayerSyncedProperties localVrPlayerInput)
        {
            _playerOrigin.GlobalTransform = localVrPlayerInput.PlayerOriginGlobalTransform;
            _head.GlobalTransform = localVrPlayerInput.HeadGlobalTransform;
            _body.GlobalTransform = localVrPlayerInput.BodyGlobalTransform;
            _leftHand.GlobalTransform = localVrPlayerInput.LeftHandGlobalTransform;
            _rightHand.GlobalTransform = localVrPlayerInput.RightHandGlobalTransform;
            _leftLaserPointer.ShowRemoteLaserPointer = localVrPlayerInput.ShowRemoteLaserPointerLeft;
            _rightLaserPointer.ShowRemoteLaserPointer = localVrPlayerInput.ShowRemoteLaserPointerRight;

            SetRemoteHandAnimationValues(localVrPlayerInput);

            // A RemoteInteractor's GlobalTransform is what VrDriveDriver reads as the hand pose,
            // so these two lines feed drive input.
            _leftInteractionPoint.GlobalTransform = localVrPlayerInput.LeftLocalInteractor.GetInteractorGlobalTransform();
            _rightInteractionPoint.GlobalTransform = localVrPlayerInput.RightLocalInteractor.GetInteractorGlobalTransform();
        }
    }

    /// <summary>
    /// Copies four values per hand (grip, trigger, thumb target, thumb stick position) from the
    /// local animators into the remote ones, and handles left and right in the same way.
    /// </summary>
    private void SetRemoteHandAnimationValues(LocalVrPlayerSyncedProperties localVrPlayerInput)
    {
        AssertionExceptionCustom.AssertNotNull(this, _remoteLeftHandAnimator);
        AssertionExceptionCustom.AssertNotNull(this, _remoteRightHandAnimator);

        _remoteLeftHandAnimator.SetRemoteGripAnimationValue(localVrPlayerInput.LeftHandXrAvatarHandAnimator.GripAnimationValue);
        _remoteLeftHandAnimator.SetRemoteTriggerAnimationValue(localVrPlayerInput.LeftHandXrAvatarHandAnimator.TriggerAnimationValue);
        _remoteLeftHandAnimator.SetRemoteThumbTargetAnimationValue(localVrPlayerInput.LeftHandXrAvatarHandAnimator.ThumbTargetValue);
        _remoteLeftHandAnimator.SetRemoteThumbStickPositionValue(localVrPlayerInput.LeftHandXrAvatarHandAnimator.ThumbStickPositionValue);

        _remoteRightHandAnimator.SetRemoteGripAnimationValue(localVrPlayerInput.RightHandXrAvatarHandAnimator.GripAnimationValue);
        _remoteRightHandAnimator.SetRemoteTriggerAnimationValue(localVrPlayerInput.RightHandXrAvatarHandAnimator.TriggerAnimationValue);
        _remoteRightHandAnimator.SetRemoteThumbTargetAnimationValue(localVrPlayerInput.RightHandXrAvatarHandAnimator.ThumbTargetValue);
        _remoteRightHandAnimator.SetRemoteThumbStickPositionValue(localVrPlayerInput.RightHandXrAvatarHandAnimator.ThumbStickPositionValue);
    }

    /// <summary>
    /// Sets links in both directions: each local interactor gets its remote counterpart, and each
    /// remote interactor gets a reference back to the local one.
    /// </summary>
    protected override void ConnectLocalPlayerProperties()
    {
        AssertionExceptionCustom.AssertNotNull(this, _leftInteractionPoint);
        AssertionExceptionCustom.AssertNotNull(this, _rightInteractionPoint);
        AssertionExceptionCustom.AssertNotNull(this, _remoteXrSocketGhostGroups);

        if (LocalPlayerService.LocalPlayerSyncDataSource is LocalVrPlayerSyncedProperties localVrPlayerInput)
        {
            localVrPlayerInput.LeftLocalInteractor.RemoteInteractor = _leftInteractionPoint;
            _leftInteractionPoint.LocalInteractorIfOwnedByThisClient = localVrPlayerInput.LeftLocalInteractor;

            localVrPlayerInput.RightLocalInteractor.RemoteInteractor = _rightInteractionPoint;
            _rightInteractionPoint.LocalInteractorIfOwnedByThisClient = localVrPlayerInput.RightLocalInteractor;

            // Pairs groups by position, so LocalXrSocketGhostGroups must hold at least as many
            // entries as _remoteXrSocketGhostGroups, in the same order; extra local entries are
            // never used, and fewer entries make the indexing fail.
            for (int i = 0; i < _remoteXrSocketGhostGroups.Count; i++)
            {
                _remoteXrSocketGhostGroups[i].Initialize(localVrPlayerInput.LocalXrSocketGhostGroups[i]);
            }
        }
    }

    /// <summary>
    /// Overrides the base head accessor; the two hand accessors below exist only on the VR player.
    /// </summary>
    public override Node3D GetHead() => _head;

    public Node3D GetHandLeft() => _leftHand;

    public Node3D GetHandRight() => _rightHand;

}
