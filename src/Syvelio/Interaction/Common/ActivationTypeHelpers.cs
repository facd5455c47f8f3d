/*
 * Tests whether a flags value shares any bit with a mask.
 */
namespace Syvelio.Interaction.Common;

public static class ActivationTypeHelpers
{
	public static bool HasAny(this InputActionTypes value, InputActionTypes mask) => (value & mask) != 0;
}
