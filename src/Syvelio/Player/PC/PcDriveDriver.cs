using System;
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Interaction.Interactions;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Player.PC
{
    /// <summary>
    /// PC driver for <see cref="DriveInteraction"/>-derived targets. Accumulates a 1D drag
    /// delta via <see cref="DriveInteraction.ApplyMouseDelta"/> each tick.
    /// <para>
    /// A quick tap with no drag is interpreted as an auto-move request:
    /// the target is moved toward the endpoint opposite the half it is currently in.
    /// </para>
    /// </summary>
    public sealed class PcDriveDriver : IInteractionDriver
    {
        /// <summary>Tooltip shared across all <see cref="DriveInteraction"/> targets:
        /// press or hold the primary button to move.</summary>
        public static readonly IActionTooltips GenericDriveHoverTooltips =
            new SimpleActionTooltips(new TranslatedTooltipData("INTERACTABLE_TOOLTIP_PRESS_OR_HOLD_PRIMARY_TO_MOVE"), null, null);

        /// <summary>
        /// Press-and-release duration (msec) below which a release counts as a "tap" rather than a drag.
        /// Together with <see cref="TapProgressDragThreshold"/> this controls whether releasing 
        /// triggers auto-move. If the release takes longer than this (or the progress moved past the
        /// threshold below) it's treated as a drag and no auto-move is triggered.
        /// </summary>
        private const ulong TapThresholdMsec = 200;

        /// <summary>
        /// Progress delta (0..1) above which a release is treated as a drag rather than a tap.
        /// Keeps tap-to-auto-move from firing when the player just nudged the slider.
        /// </summary>
        private const float TapProgressDragThreshold = 0.05f;
        
        /// <summary>
        /// Set in OnEngage; Tick and OnInput assume engagement has already happened.
        /// </summary>
        private DriveInteraction _drive;
        private readonly PcDriverContext _pcDriverContext;

        private ulong _pressStartMsec;
        private float _pressStartProgress;
        private MouseEngagementContext _engagementContext;

        public PcDriveDriver(PcDriverContext context)
        {
            _pcDriverContext = context;
        }

        public IActionTooltips DesiredTooltips => null;

        public void OnEngage()
        {
            _drive = (DriveInteraction)_pcDriverContext.Target.Interaction;
            var remote = _pcDriverContext.RemoteInteractor;
            // The press time and progress are captured at engage so release can tell a tap from a
            // drag.
            _pressStartMsec = Time.GetTicksMsec();
            _pressStartProgress = _drive.ProgressPredictedOrServer;

            // Snapshot the engagement frame so subsequent ApplyMouseDelta calls accumulate
            // against a stable reference. Hinge drives compute the scroll sign and edge-on
            // state once here; other drives use a positive sign and not edge-on.
            var cameraPosition = remote.GlobalTransform.Origin;
            var (scrollSign, isEdgeOn) = _drive is HingeDriveInteraction hinge
                ? hinge.ComputeMouseEngagement(_pcDriverContext.Target, _pcDriverContext.HitPosition, cameraPosition)
                : (1f, false);
            // The grab point is stored in the target's local space, so it stays fixed even if the
            // target moves during the drag.
            _engagementContext = new MouseEngagementContext
            {
                GrabLocalAtEngagement = _pcDriverContext.Target.GlobalTransform.AffineInverse()
                                        * _pcDriverContext.HitPosition,
                ScrollSign = scrollSign,
                IsEdgeOn = isEdgeOn,
            };

            // Seed the synced request with the current predicted progress so remote observers
            // see the manipulation-in-progress flag before the first ApplyMouseDelta arrives.
            remote.ManipulateProgress = _drive.ProgressPredictedOrServer;
        }

        public void OnDisengage()
        {
            // Leave ManipulateProgress set as the latched target.
        }

        public void Tick(double delta)
        {
            var mouseDelta = _pcDriverContext.MouseDelta;
            // A still mouse sends no delta, so holding without moving leaves the progress where it
            // is.
            if (mouseDelta == Vector2.Zero)
            {
                return;
            }
            _drive.ApplyMouseDelta(_pcDriverContext.Target, _pcDriverContext.RemoteInteractor, mouseDelta, _engagementContext);
        }

        public bool OnInput(InputActionTypes action, bool pressed)
        {
            // Only the primary release is handled here; presses and other actions pass through
            // unhandled.
            if (action != InputActionTypes.PcPrimary || pressed)
            {
                return false;
            }

            var remote = _pcDriverContext.RemoteInteractor;

            var holdDurationMsec = Time.GetTicksMsec() - _pressStartMsec;
            var dragProgress = Mathf.Abs(_drive.ProgressPredictedOrServer - _pressStartProgress);
            // Both must hold: a short hold under 200 ms and a progress change under 0.05. A fast
            // flick that moves the slider is still a drag.
            if (holdDurationMsec < TapThresholdMsec && dragProgress < TapProgressDragThreshold)
            {
                // A quick tap that didn't drag — interpret as "move to the opposite endpoint".
                var directionToGo = _drive.ProgressPredictedOrServer < 0.5f ? 1f : 0f;
                _drive.RequestAutoMoveToExtreme(directionToGo);
            }

            // Leaving the target where it is (tap-to-auto-move, if happening, takes over
            // from here).
            remote.ManipulateRequest = null;
            return true;
        }
    }
}
