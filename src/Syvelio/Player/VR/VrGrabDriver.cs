using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Interaction.Interactions;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Player.VR;

/// <summary>
/// VR implementation of the Grab interaction.
///Transform of the grabbable object isn't changed here, as the interactor moves to the desired position in-game by itself
///</summary>
public sealed class VrGrabDriver(VrDriverContext context) : IInteractionDriver
{
	private VrDriverContext _context = context;

	/// <summary>
	/// Relation between hand transform and thing transform
	/// </summary>
	private Transform3D _grabOffset = Transform3D.Identity;

	public IActionTooltips? DesiredTooltips => null;

	public void OnEngage()
	{
		var interactor = _context.RemoteInteractor;

		// The offset is the target's pose in the interactor's local space, so interactor * offset
		// reproduces the target's pose at engage: it is picked up where it is, with no jump.
		_grabOffset = _context.Target.Interaction is GrabInteraction { GrabOffsetOverride: { } grabOffset }
			? grabOffset
			: interactor.GlobalTransform.Inverse() * _context.Target.GlobalTransform;

		interactor.CarryTarget = interactor.GlobalTransform * _grabOffset;
	}

	public void OnDisengage()
	{
	}

	public void Tick(double delta)
	{
		var interactor = _context.RemoteInteractor;

		// Once the carry is judged lost, the request is dropped and no further target is written
		// for that tick.
		if (CarryPredictionGuard.IsCarryLost(_context.Target, interactor))
		{
			interactor.CarryRequest = null;
			return;
		}

		interactor.CarryTarget = interactor.GlobalTransform * _grabOffset;
	}

	public bool OnInput(InputActionTypes action, bool pressed)
	{
		// Only the trigger's release ends the grab; presses and other actions fall through
		// unhandled.
		if (action != InputActionTypes.VrTriggerClick || pressed)
		{
			return false;
		}

		// Revert to the grabbing location and let gravity pull from there.
		var interactor = _context.RemoteInteractor;
		interactor.CarryTarget = interactor.GlobalTransform * _grabOffset;
		interactor.CarryRequest = null;
		return true;
	}
}
