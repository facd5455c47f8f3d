using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Interaction.Interactions.RescaleInteraction;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Player.PC;

/// <summary>
/// Mouse-drag uniform rescale. Each frame, the mouse delta is projected onto the outward-radial
/// screen direction (the direction from the bound-sphere center toward the handle, projected onto
/// the camera's screen plane) and accumulated onto the owner's progress. Dragging the handle away
/// from the object grows the scale; toward it shrinks.
/// </summary>
public sealed class PcRescaleDriver : IInteractionDriver
{
    private readonly PcDriverContext _context;
    /// <summary>
    /// Scale-progress change per pixel of mouse travel along the outward direction, so 200 px of
    /// straight outward drag covers the full 0..1 range.
    /// </summary>
    private const float ProgressPerPixel = 0.005f;

    private Vector2 _outwardScreenDirection = Vector2.Zero;

    public PcRescaleDriver(PcDriverContext context)
    {
        _context = context;
    }

    public IActionTooltips? DesiredTooltips => null;

    public void OnEngage()
    {
        RemoteInteractor cameraInteractor = _context.RemoteInteractor;
        RescaleInteraction? rescale = RescaleLookup.FindRescaleFor(_context.Target);
        if (rescale == null)
        {
            return;
        }

        // Fixed once at engage, so the grow direction does not flip if the camera or handle moves
        // during the drag.
        _outwardScreenDirection = ComputeOutwardScreenDirection(_context.Target, rescale, cameraInteractor);

        // Uniform rescale is assumed, so only X is read; a non-3D owner starts from the minimum
        // scale.
        float currentScale = (rescale.Owner as Node3D)?.Scale.X ?? rescale.MinScale;
        // Progress is seeded from the owner's current scale so the first tick does not jump the
        // object to a stale value.
        cameraInteractor.ManipulateProgress = rescale.ProgressFromScale(currentScale);
    }

    public void OnDisengage()
    {
    }

    public void Tick(double delta)
    {
        Vector2 mouseDelta = _context.MouseDelta;
        // No motion means no change, so the clamp and property write are skipped on idle frames.
        if (mouseDelta == Vector2.Zero)
        {
            return;
        }

        RemoteInteractor cameraInteractor = _context.RemoteInteractor;
        // Only the component along the outward direction counts: a 10 px drag at 90 degrees to it
        // changes nothing, while 10 px straight outward adds 0.05.
        float dotWithOutward = mouseDelta.Dot(_outwardScreenDirection);
        cameraInteractor.ManipulateProgress = Mathf.Clamp(
            cameraInteractor.ManipulateProgress + (dotWithOutward * ProgressPerPixel),
            0.0f,
            1.0f);
    }

    public bool OnInput(InputActionTypes action, bool pressed)
    {
        // Only the release of the primary button ends the drag; presses and other actions are left
        // to other handlers.
        if (action != InputActionTypes.PcPrimary || pressed)
        {
            return false;
        }

        // Clearing the request ends the rescale manipulation.
        _context.RemoteInteractor.ManipulateRequest = null;
        return true;
    }

    /// <summary>
    /// Computes the screen direction along which the mouse must move to *grow* the scale. Projects
    /// the handle's offset from the bound-sphere center onto the camera's right/up axes; the mouse
    /// is in Godot's screen convention (+X right, +Y down), so the up component is negated.
    /// </summary>
    private static Vector2 ComputeOutwardScreenDirection(
        Interactable handle,
        RescaleInteraction rescale,
        RemoteInteractor cameraInteractor)
    {
        Node3D? owner3D = rescale.Owner as Node3D;
        if (owner3D == null)
        {
            // Fallback diagonal (down-right on screen) when there is no 3D owner to measure from.
            return new Vector2(1f, 1f).Normalized();
        }

        Vector3 offset = handle.GlobalPosition - owner3D.ToGlobal(rescale.BoundCenter);
        Basis camBasis = cameraInteractor.GlobalTransform.Basis;
        Vector2 screenOffset = new Vector2(offset.Dot(camBasis.X), -offset.Dot(camBasis.Y));
        // When the handle sits on the bound center or lies along the view axis, the projected
        // offset is near zero and cannot be normalized, so the diagonal fallback is used.
        return screenOffset.LengthSquared() < 0.000001f
            ? new Vector2(1f, 1f).Normalized()
            : screenOffset.Normalized();
    }
}
