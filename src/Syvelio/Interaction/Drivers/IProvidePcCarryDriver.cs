/*
 * Factory for the PC carry driver, given a PC driver context.
 */
namespace Syvelio.Interaction.Drivers;

public interface IProvidePcCarryDriver {
    IInteractionDriver CreatePcCarryDriver(PcDriverContext context);
}
