/*
 * Drives one Triggerable from PC input by wrapping a grab driver. Placing state, tooltips, engage,
 * disengage and ticking all pass straight to the grab driver, while each input goes first to the
 * Triggerable's trigger check and reaches the grab driver only if that check declines it.
 */
using Godot;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Tooltips;
using Syvelio.Player.PC;

namespace Syvelio.Interaction.Common
{
    /// <summary>
    /// PC-side drive for a single Triggerable. Delegates all player input handling to PcGrabDriver,
    /// adding trigger capability for the grabbed object.
    /// </summary>
    public sealed class PcTriggerableDriver : IInteractionDriver, IPlacingDriver
    {
        private Syvelio.Interaction.Drivers.PcDriverContext _context;
        private Syvelio.Interaction.Common.Triggerable _worldItem;
        private readonly PcGrabDriver _carry;

        public PcTriggerableDriver(Syvelio.Interaction.Drivers.PcDriverContext context, Syvelio.Interaction.Common.Triggerable triggerable)
        {
            _context = context;
            _worldItem = triggerable;
            // The grab driver gets the same context whose remote interactor is used for
            // triggering.
            _carry = new PcGrabDriver(context);
        }

        public bool IsPlacing => _carry.IsPlacing;
        public IActionTooltips DesiredTooltips => _carry.DesiredTooltips;

        public void OnEngage() => _carry.OnEngage();
        public void OnDisengage() => _carry.OnDisengage();
        public void Tick(double delta) => _carry.Tick(delta);

        public bool OnInput(InputActionTypes action, bool pressed)
        {
            // A true result consumes the input, so the grab driver never sees that press or
            // release.
            if (_worldItem.ClientTryTrigger(action, pressed, _context.RemoteInteractor, _carry.IsPlacing))
                return true;
            return _carry.OnInput(action, pressed);
        }
    }
}
