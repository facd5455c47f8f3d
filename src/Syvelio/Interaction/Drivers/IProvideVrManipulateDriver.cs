/*
 * Factory for the VR manipulate driver, given a VR driver context.
 */
namespace Syvelio.Interaction.Drivers;

public interface IProvideVrManipulateDriver {
    IInteractionDriver CreateVrManipulateDriver(VrDriverContext context);
}
