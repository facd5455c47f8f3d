using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Interaction.Interactions;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Player.PC
{
    /// <summary>
    /// PC driver for <see cref="GrabInteraction"/>-derived targets. Encapsulates the carry-side state
    /// machine (Equipped ↔ Placing) and the per-tick smoothing of `CarryTarget`.
    /// <para>
    /// Tooltips that reference the target's tooltip provider (the primary tooltip) live in the
    /// target's <see cref="GrabInteraction"/>; this driver owns only the targetless prompts.
    /// </para>
    /// </summary>
    public sealed class PcGrabDriver : IInteractionDriver, IPlacingDriver, IActionTooltipsProvider
    {
        private enum State
        {
            Equipped,
            Placing,
        }

        /// <summary>Hover tooltips shared across every <see cref="GrabInteraction"/>
        /// target: press primary to grab.</summary>
        public static readonly IActionTooltips GenericGrabbableHoverTooltips =
            new SimpleActionTooltips(new TranslatedTooltipData("INTERACTABLE_TOOLTIP_PRESS_PRIMARY_TO_GRAB"), null, null);

        /// <summary>
        /// Default carry pose relative to the camera anchor: right, down and forward; a
        /// GrabOffsetOverride on the target replaces it.
        /// </summary>
        private static readonly Transform3D AtSideOffset =
            new Transform3D(Basis.Identity, new Vector3(.4f, -0.3f, -.5f));

        private readonly PcDriverContext _pcDriverContext;

        /// <summary>Fallback tooltips in Equipped mode when no socket is hovered —
        /// the secondary is "Q: place in world".</summary>
        private readonly IActionTooltips EquippedTooltips;

        /// <summary>Socket-mode tooltips. Primary = "Place"; secondary = "Q: place in world".</summary>
        private readonly IActionTooltips HoveringSocketTooltips;

        /// <summary>Tooltips shown while this driver is in <see cref="State.Placing"/> — primary
        /// drops at the placement target, secondary returns to carrying.</summary>
        private readonly IActionTooltips PlacingTooltips;

        /// <summary>
        /// Each driver starts in Equipped; only the secondary action changes the state.
        /// </summary>
        private State _state = State.Equipped;

        /// <summary>Empty and valid socket the driver is hovering this frame, if any. Written in
        /// <see cref="Tick"/>, read by <see cref="DesiredTooltips"/>.</summary>
        private Socket _hoveredSocket;

        public PcGrabDriver(PcDriverContext context)
        {
            _pcDriverContext = context;
            EquippedTooltips = new SimpleActionTooltips(
                null,
                new TranslatedTooltipData("INTERACTABLE_TOOLTIP_PRESS_Q_TO_PLACE_IN_WORLD"),
                null
            );
            HoveringSocketTooltips = new SimpleActionTooltips(
                new TranslatedTooltipData("INTERACTABLE_TOOLTIP_PRESS_PRIMARY_TO_PLACE"),
                new TranslatedTooltipData("INTERACTABLE_TOOLTIP_PRESS_Q_TO_PLACE_IN_WORLD"),
                null
            );
            PlacingTooltips = new SimpleActionTooltips(
                new TranslatedTooltipData("INTERACTABLE_TOOLTIP_PRESS_PRIMARY_TO_PLACE"),
                new TranslatedTooltipData("INTERACTABLE_TOOLTIP_PRESS_Q_TO_CARRY_BY_SIDE"),
                null
            );
        }

        /// <summary>True while the driver is in placement mode (carry target follows the ray).</summary>
        public bool IsPlacing => _state == State.Placing;

        public IActionTooltips DesiredTooltips
        {
            get
            {
                switch (_state)
                {
                    case State.Equipped:
                        // Delegate the primary tooltip to the grabbed target (it owns the localization key).
                        if (_pcDriverContext.Target.Interaction is GrabInteraction grabInteraction)
                        {
                            // The target's own tooltips win; the driver's set fills the slots they
                            // leave empty, and the socket-specific set is used only while an empty
                            // valid socket is hovered.
                            return new ActionTooltipsWithFallback(
                                grabInteraction.GrabbedActionTooltipsProvider?.DesiredTooltips,
                                _hoveredSocket != null ? HoveringSocketTooltips : EquippedTooltips
                            );
                        }

                        break;
                    case State.Placing:
                        return PlacingTooltips;
                }

                return null;
            }
        }

        public void OnEngage()
        {
        }

        public void OnDisengage()
        {
        }

        public void Tick(double delta)
        {
            var remote = _pcDriverContext.RemoteInteractor;

            // Carry stopped when prediction and server state disagree; clearing the request and
            // returning stops any further CarryTarget writes this tick.
            if (CarryPredictionGuard.IsCarryLost(_pcDriverContext.Target, remote))
            {
                // Stale lock that hasn't been reconciled yet — see CarryPredictionGuard.
                remote.CarryRequest = null;
                return;
            }

            // "Hovering socket" is re-evaluated every frame while equipped.
            if (_state == State.Equipped
                && _pcDriverContext.Interactor.TryGetEmptyAndValidSocket(
                    _pcDriverContext.Target, out var hoveredSocket, out _))
            {
                _hoveredSocket = hoveredSocket;
            }
            else
            {
                _hoveredSocket = null;
            }

            // Both modes smooth toward their target at rate 18 so switching modes glides instead
            // of jumping; only CommitPlacement snaps.
            remote.CarryTarget = _state == State.Placing
                ? Syvelio.Utilities.Math.SmoothTowards(remote.CarryTarget, ComputePlacingTarget(), delta, 18f)
                : Syvelio.Utilities.Math.SmoothTowards(remote.CarryTarget, ComputeCarryingTarget(), delta, 18f);
        }

        public bool OnInput(InputActionTypes action, bool pressed)
        {
            switch (action)
            {
                case InputActionTypes.PcPrimary when pressed:
                    return OnPrimaryPressed();
                case InputActionTypes.PcSecondary when pressed:
                    return OnSecondaryPressed();
                default:
                    return false;
            }
        }

        private bool OnPrimaryPressed()
        {
            switch (_state)
            {
                // The socket check is repeated here instead of reading _hoveredSocket, so a press
                // before the next Tick still sees the current aim.
                case State.Equipped
                    when _pcDriverContext.Interactor.TryGetEmptyAndValidSocket(
                        _pcDriverContext.Target, out _, out _):
                    // Place mode: drop into the aimed slot by releasing the carry request.
                    _pcDriverContext.RemoteInteractor.CarryRequest = null;
                    return true;
                case State.Equipped:
                    // Grab mode: look for a hovered grabbable.
                    return TryFindHoveredGrabbable();
                case State.Placing:
                    CommitPlacement();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Secondary toggles between <see cref="State.Equipped"/> and
        /// <see cref="State.Placing"/>.</summary>
        private bool OnSecondaryPressed()
        {
            switch (_state)
            {
                case State.Equipped:
                    _state = State.Placing;
                    return true;
                case State.Placing:
                    _state = State.Equipped;
                    return true;
                default:
                    return false;
            }
        }

        private void CommitPlacement()
        {
            var remote = _pcDriverContext.RemoteInteractor;
            // Snap the target to wherever the ray is hitting — no smoothing.
            remote.CarryTarget = ComputePlacingTarget();

            // Release the carry request so the target is dropped there.
            remote.CarryRequest = null;
        }

        /// <summary>Fallback when primary is pressed in <see cref="State.Equipped"/> without
        /// targeting an empty Socket: returns whether the hovered Interactable has a GrabInteraction.</summary>
        private bool TryFindHoveredGrabbable()
        {
            return _pcDriverContext.Interactor.TryGetInteractable(out var interactable, out _)
                   && interactable.Interaction is GrabInteraction;
        }

        private Transform3D ComputeCarryingTarget()
        {
            var sideOffset = (_pcDriverContext.Target.Interaction as GrabInteraction)?.GrabOffsetOverride
                             ?? AtSideOffset;
            return AtSideAnchor.Compute(_pcDriverContext.Interactor, _pcDriverContext.Target,
                _pcDriverContext.CameraAnchor, sideOffset, _pcDriverContext.Target.EstimatedSize);
        }

        private Transform3D ComputePlacingTarget()
        {
            return PlacementTarget.Compute(_pcDriverContext.Interactor, _pcDriverContext.CameraAnchor,
                _pcDriverContext.Target);
        }
    }
}
