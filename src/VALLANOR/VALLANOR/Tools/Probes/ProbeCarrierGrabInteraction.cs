/*
 * Adapts a probe carrier to PC input by wrapping a grab driver. Engage, disengage, tick and any
 * input not consumed here go to the inner driver, while pressed secondary and escape actions first
 * send retract requests to the carrier by RPC to peer 1. Tooltips show the carrier's probe hints
 * while a probe is visible, falling back to the grab driver's. The grab interaction gets its PC
 * driver from the carrier set in PcDriverProvider and throws if none results.
 */
using Godot;
using Syvelio.Player.PC;
using System;
using Syvelio.Interaction.Interactions;
using Syvelio.Interaction.Drivers;
using System.Linq;
using Syvelio.Interaction.Tooltips;
using Syvelio.Interaction.Common;

namespace VALLANOR.VALLANOR.Tools.Probes
{
    internal class ProbeCarrierInteractionDriver : IInteractionDriver
    {
        private readonly PcGrabDriver _carry;
        private ProbeCarrier _probeCarrier;

        public ProbeCarrierInteractionDriver(PcDriverContext context, ProbeCarrier probeCarrier)
        {
            _probeCarrier = probeCarrier;
            _carry = new PcGrabDriver(context);
        }

        /// <summary>
        /// Built afresh on each read, so the probe hint appears or disappears as probe visibility
        /// changes.
        /// </summary>
        public IActionTooltips? DesiredTooltips => new ActionTooltipsWithFallback(VoltmeterTooltips, _carry.DesiredTooltips);

        private IActionTooltips? VoltmeterTooltips
        {
            get
            {
                // Null when no probe in AllProbes is visible, including when the carrier holds no
                // probes.
                if (!_probeCarrier.AllProbes.Any(p => p.Visible))
                {
                    return null;
                }

                return new SimpleActionTooltips(
                    new TranslatedTooltipData("Indsæt prober med E eller venstre museknap"),
                    null,
                    new TranslatedTooltipData("Tryk Esc for at gå tilbage"));
            }
        }

        public void OnDisengage()
        {
            _carry.OnDisengage();
        }

        public void OnEngage()
        {
            _carry.OnEngage();
        }

        public bool OnInput(InputActionTypes action, bool pressed)
        {
            // Releases skip the probe logic so the grab driver sees every release.
            if (!pressed)
            {
                return _carry.OnInput(action, pressed);
            }

            if (ActivationTypeHelpers.HasAny(action, InputActionTypes.PcSecondary))
            {
                // Retract all probes
                _probeCarrier.RpcId(1, ProbeCarrier.MethodName.RetractAllProbes);
                // After requesting the retraction, the secondary press still reaches the grab
                // driver.
                return _carry.OnInput(action, pressed);
            }

            if (ActivationTypeHelpers.HasAny(action, InputActionTypes.PcEscape))
            {
                // try to retract probe instead of leaving interaction
                if (_probeCarrier.AllProbes.Concat(_probeCarrier.CurrentProcedureProbes).Any(p => p is { IsSocketed: true, PreventDesocketing: false }))
                {
                    // Escape is consumed only when some probe is socketed and allows desocketing;
                    // otherwise it falls through to the grab driver below.
                    _probeCarrier.RpcId(1, ProbeCarrier.MethodName.RetractMostRecentProbe);
                    return true;
                }
            }

            return _carry.OnInput(action, pressed);
        }

        public void Tick(double delta)
        {
            _carry.Tick(delta);
        }
    }

    public partial class ProbeCarrierGrabInteraction : GrabInteraction
    {
        public ProbeCarrier PcDriverProvider { get; set; }

        public override IInteractionDriver CreatePcCarryDriver(PcDriverContext context)
        {
            // Null either when PcDriverProvider is unset or when its factory returns null; both
            // cases throw below.
            var driverThatWeWillUse = PcDriverProvider?.CreatePcCarryDriver(context);

            if (driverThatWeWillUse is null)
            {
                throw new InvalidOperationException($"{nameof(ProbeCarrierGrabInteraction)} expected its {nameof(PcDriverProvider)} to be set. This should be done in _Ready");
            }

            return driverThatWeWillUse;
        }
    }
}
