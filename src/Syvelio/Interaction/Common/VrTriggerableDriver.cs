/*
 * Wraps a VR grab driver so that a held Triggerable carries like a normal object. Each button
 * event is offered to the Triggerable first, and the grab driver only sees the events it does not
 * claim. Tooltips, engage, disengage and ticking pass straight through.
 */
#region

using Godot;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Tooltips;
using Syvelio.Player.VR;

#endregion

namespace Syvelio.Interaction.Common;

public sealed class VrTriggerableDriver : IInteractionDriver
{
    private VrDriverContext _context;
    private Triggerable _triggerable;
    private readonly VrGrabDriver _carry;

    public VrTriggerableDriver(VrDriverContext context, Triggerable triggerable)
    {
        _context = context;
        _triggerable = triggerable;

        _carry = new VrGrabDriver(_context);
    }

    public IActionTooltips DesiredTooltips
    {
        get
        {
            return _carry.DesiredTooltips;
        }
    }

    public void OnEngage()
    {
        _carry.OnEngage();
    }

    public void OnDisengage()
    {
        _carry.OnDisengage();
    }

    public void Tick(double delta)
    {
        _carry.Tick(delta);
    }

    public bool OnInput(InputActionTypes action, bool pressed)
    {
        // Passing false for isPlacing means placement never blocks triggering on this path.
        if (_triggerable.ClientTryTrigger(action, pressed, _context.RemoteInteractor, false))
        {
            return true;
        }

        return _carry.OnInput(action, pressed);
    }
}
