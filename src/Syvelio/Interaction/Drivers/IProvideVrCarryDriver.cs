/*
 * Factory for the VR carry driver, given a VR driver context.
 */
namespace Syvelio.Interaction.Drivers;

public interface IProvideVrCarryDriver {
    IInteractionDriver CreateVrCarryDriver(VrDriverContext context);
}
