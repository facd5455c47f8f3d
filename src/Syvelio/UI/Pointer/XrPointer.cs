/*
 * Drives a UI pointer from an XR hand controller. It forwards that controller's button presses and
 * releases to the base pointer's ButtonPressed and ButtonReleased, tagged with the hand they came
 * from. It also shows or hides the laser when the app event service toggles the remote laser
 * pointer for this pointer's type. That event subscription lasts from entering to leaving the
 * tree, while the controller handlers are attached once in _Ready; editor runs skip both.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Player.VR;

namespace Syvelio.UI.Pointer;

public partial class XrPointer : UiPointerBase
{
	[Export] private XrHandController _controller;
	private XRController3D _activeController;

	/// <summary>
	/// Left or right comes from the exported controller's IsLeftController flag; with no controller
	/// assigned, the base device is used.
	/// </summary>
	protected override XrPointerEvent.DeviceType Device
	{
		get
		{
			if (_controller is {IsLeftController: true})
			{
				return XrPointerEvent.DeviceType.LeftDevice;
			}

			if (_controller is {IsLeftController: false})
			{
				return XrPointerEvent.DeviceType.RightDevice;
			}

			return base.Device;
		}
	}

	public override void _Ready()
	{
		base._Ready();
		if (Engine.IsEditorHint())
		{
			return;
		}

		AssertionExceptionCustom.AssertNotNull(this, _controller);
		_activeController = _controller;
		// The lambda always passes _controller as the source, so it matches _activeController
		// while that still holds the value set above.
		_controller.ButtonPressed += (button) => { OnButtonPressed(button, _controller); };
		_controller.ButtonReleased += OnButtonReleased;
	}

	public override void _EnterTree()
	{
		base._EnterTree();
		if (!Engine.IsEditorHint())
		{
			AppServiceLocator.Get<IAppEventService>().OnToggleRemoteLaserPointer += OnToggleRemoteLaserPointer;
		}
	}

	public override void _ExitTree()
	{
		if (!Engine.IsEditorHint())
		{
			AppServiceLocator.Get<IAppEventService>().OnToggleRemoteLaserPointer -= OnToggleRemoteLaserPointer;
		}

		base._ExitTree();
	}

	public override void _Process(double delta)
	{
		if (Engine.IsEditorHint() || !IsInsideTree())
		{
			return;
		}
		// update position to controller position.
		if (_controller == null && _activeController != null)
		{
			// This copy happens only when no exported controller is set but an active one remains.
			Transform = _activeController.Transform;
		}

		base._Process(delta);
	}

	private void OnButtonPressed(string buttonName, XRController3D controller)
	{
		if (buttonName == ActiveButtonAction && Enabled)
		{
			// A press from another controller only makes that controller active; its next press
			// fires.
			if (controller == _activeController)
			{
				var device = _controller is {IsLeftController: true}
					? XrPointerEvent.DeviceType.LeftDevice
					: XrPointerEvent.DeviceType.RightDevice;
				ButtonPressed(device);
			}
			else
			{
				// Change controller
				_activeController = controller;
				return;
			}
		}
	}

	private void OnToggleRemoteLaserPointer(bool isVisible, LaserPointerTypes pointerTypes)
	{
		// Toggles meant for other laser pointer types are ignored.
		if (LaserPointerType != pointerTypes)
		{
			return;
		}

		ShowRemoteLaserPointer = isVisible;
		ShowLaser = ShowRemoteLaserPointer ? LaserShow.Show : LaserShow.Hide;
		UpdateTargetMaterial();
	}

	private void OnButtonReleased(string buttonName)
	{
		// A release is forwarded only while a collider is targeted.
		if (buttonName == ActiveButtonAction && _targetCollider != null)
		{
			var device = _controller is {IsLeftController: true}
				? XrPointerEvent.DeviceType.LeftDevice
				: XrPointerEvent.DeviceType.RightDevice;
			ButtonReleased(device);
		}
	}
}
