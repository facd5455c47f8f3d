/*
 * Turns a remote interactor's hand motion into movement of a DriveInteraction. OnEngage stores the
 * target drive, the starting pose and the starting progress, and it must run before Tick or
 * OnDisengage, which use _drive. Tick passes the pose change since the last frame to the drive.
 * OnDisengage treats a release with almost no progress change as a tap and starts an automatic
 * move to one end.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Interactions;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Player.VR;

/// <summary>
/// Maps hand-position input to linear drive movement.
/// </summary>
public sealed class VrDriveDriver : IInteractionDriver
{
    private readonly VrDriverContext _context;

    public VrDriveDriver(VrDriverContext context) => _context = context;
    public IActionTooltips DesiredTooltips => null;
    
    private DriveInteraction _drive;
    private Transform3D _previousHandPose;
    private float _onEngageDriveProgress;

    public void OnEngage()
    {
        _drive = (DriveInteraction)_context.Target.Interaction;
        RemoteInteractor remoteInteractor = _context.RemoteInteractor;
        _previousHandPose = remoteInteractor.GlobalTransform;
        // Seeds ManipulateProgress with the drive's current progress, so manipulation starts from
        // where the drive is.
        remoteInteractor.ManipulateProgress = _drive.ProgressPredictedOrServer;
        _onEngageDriveProgress = _drive.ProgressPredictedOrServer;
    }

    public void OnDisengage()
    {
        // didn't move → treat as tap → auto-toggle. Don't commit (no change to commit).
        var didntMove = Mathf.Abs(_onEngageDriveProgress - _drive.ProgressPredictedOrServer) < 0.025f;
        if (didntMove)
        {
            // Below halfway moves to 1 and otherwise to 0; exactly 0.5 goes to 0.
            _drive.RequestAutoMoveToExtreme(_drive.ProgressPredictedOrServer < 0.5f ? 1 : 0);
        }
    }

    public void Tick(double delta)
    {
        RemoteInteractor remoteInteractor = _context.RemoteInteractor;
        Transform3D currentHandPose = remoteInteractor.GlobalTransform;
        _drive.ApplyHandDelta(_context.Target, remoteInteractor, _previousHandPose, currentHandPose);
        // Keeps the pose, so the next Tick passes only the motion made since this frame.
        _previousHandPose = currentHandPose;
    }

    public bool OnInput(InputActionTypes action, bool pressed)
    {
        // Consumes only the release of the trigger click; a press or any other action returns
        // false.
        if(action != InputActionTypes.VrTriggerClick || pressed)
            return false;
        
        _context.RemoteInteractor.ManipulateRequest = null;
        return true;
    }
}
