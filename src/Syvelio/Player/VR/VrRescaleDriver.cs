using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Interaction.Interactions.RescaleInteraction;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Player.VR;

/// <summary>
/// VR half of the rescale interaction, the monitor's <see cref="RescaleJoint"/>. Engage binds to
/// the rescale and converts the grab distance into the rescale progress the monitor reads:
/// pulling the controller back from the bound centre scales the screen down, pushing it out back
/// up, and releasing the trigger unbinds. The controller's pose picks out the grab point here just
/// as the finger does in XR — no delta accumulation, each Tick reads the current distance fresh,
/// and the held point stays glued to the controller, so there's no blending to lean on.
/// </summary>
public sealed class VrRescaleDriver(VrDriverContext context) : IInteractionDriver
{
    private VrDriverContext _context = context;

    private RescaleInteraction? _rescale;

    /// <summary>
    /// Reference point for the distance-driven scale, marking where pulling the controller to zero
    /// reaches the smallest scale — the screen's <see cref="RescaleInteraction.BoundCenter"/>
    /// frozen at engage. Pinning it there keeps the measure well-defined however the driver later
    /// teleports: the displayed things drift around with that teleport, and tracking them would
    /// shift which distance counts as "neutral" and drift the scale beneath a still hand.
    /// </summary>
    private Vector3 _boundCenterAtEngagement;

    /// <summary>
    /// Distance from the controller to the reference point at engagement — the neutral grab
    /// distance the scale is measured against. Always positive, floored to avoid division by zero
    /// when the trigger shuts right at the centre.
    /// </summary>
    private float _initialHandToCenterLength;

    /// <summary>
    /// The screen's actual scale when the interaction starts. The trigger is a button with no
    /// analog amount, so the player never picked a scale — the driver derives one off this at
    /// binding, keeping the controls continuous (no jump) and the rest of the interaction working
    /// off a real scale anyway.
    /// </summary>
    private float _initialScale;

    public IActionTooltips? DesiredTooltips => null;

    public void OnEngage()
    {
        var interactor = _context.RemoteInteractor;
        var rescale = RescaleLookup.FindRescaleFor(_context.Target);
        if (rescale?.Owner is not Node3D ownerNode)
        {
            // Leaving _rescale unset makes Tick a no-op for this engagement.
            return; // no rescale, or unusable: ignore the input (the trigger returns false)
        }

        _rescale = rescale;
        // BoundCenter is in the owner's local space; converting to global once here freezes the
        // reference point for the whole interaction.
        _boundCenterAtEngagement = ownerNode.ToGlobal(rescale.BoundCenter);
        // Floored to nonzero so the engagement division below can't blow up when the controller
        // shuts right at the bound centre.
        _initialHandToCenterLength = Mathf.Max(
            (interactor.GlobalPosition - _boundCenterAtEngagement).Length(), 0.0001f);
        // Only the X component is read, so the scale is treated as uniform.
        _initialScale = ownerNode.Scale.X;
        // Report the current level straight away, so anything reading the manipulation fraction
        // via IClientInteractionService (the interactor's progress bar) sees it from the very
        // first frame rather than only once the player moves their hand, the progress above
        // coming off the grab-off-centre distance.
        interactor.ManipulateProgress = rescale.ProgressFromScale(_initialScale);
    }

    public void OnDisengage()
    {
    }

    public void Tick(double delta)
    {
        var rescale = _rescale;
        if (rescale == null)
        {
            return;
        }

        var interactor = _context.RemoteInteractor;

        // Distance from the frozen reference point, normalised against its at-engagement value,
        // gives a multiplicative scale — pulling back from the centre shrinks the things, pushing
        // out grows them back — folded onto where the binding began, then through the monitor's
        // own progress curve into the 0..1 fraction the carry pose and the scaling step work off.
        // Frozen reference plus stateless read = continuous, no drift.
        var progress = (interactor.GlobalPosition - _boundCenterAtEngagement).Length()
                       / _initialHandToCenterLength;
        interactor.ManipulateProgress = rescale.ProgressFromScale(_initialScale * progress);
    }

    public bool OnInput(InputActionTypes action, bool pressed)
    {
        // Only the trigger's release ends the rescale; presses and other actions are left for
        // others to handle.
        if (action != InputActionTypes.VrTriggerClick || pressed)
        {
            return false;
        }

        // Clearing the request unbinds the rescale; the progress last written is left as it is.
        _context.RemoteInteractor.ManipulateRequest = null;
        return true;
    }
}
