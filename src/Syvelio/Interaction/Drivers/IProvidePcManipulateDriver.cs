/*
 * Factory for the PC manipulate driver, given a PC driver context.
 */
namespace Syvelio.Interaction.Drivers;

public interface IProvidePcManipulateDriver {
    IInteractionDriver CreatePcManipulateDriver(PcDriverContext context);
}
