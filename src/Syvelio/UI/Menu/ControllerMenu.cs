/*
 * Runs a VR in-session menu that is held by either hand. PressButton parents it under that hand's
 * pivot and shows it, or hides it again if the same hand presses while it is visible. While a
 * controller owns it, each frame eases the menu toward the pivot and turns it about the vertical
 * axis to face the camera. HideUI parks it under the player origin and clears ownership. The
 * fields _controller, _hasOwner and _isOnLeftController are shared by these paths and by the
 * laser-pointer toggle raised from the menu scene.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Player.VR;
using Syvelio.UI.Pointer;
using Log = Syvelio.Foundation.Observability.Log;

namespace Syvelio.UI.Menu;

public partial class ControllerMenu : ControllerUI3D
{
	[Export]
	private Node3D _playerOrigin;
	
	[Export]
	private XRCamera3D _playerCamera;
	
	[Export]
	private Viewport2DIn3D _menu;

	[Export]
	private Node3D _menuPivotLeft;

	[Export]
	private Node3D _menuPivotRight;
	
	private InSessionMenu _inSessionMenu;
	private XrHandController _controller;
	
	/// <summary>
	/// Per-frame blend is 1 - _smoothing, so the default 0.75 closes 25% of the remaining position
	/// and rotation gap each frame.
	/// </summary>
	[Export(PropertyHint.Range, "0.0f,0.95f")]
	private float _smoothing = 0.75f;
	
	private IAppEventService _appEventService;

	private Node3D _menuPivot;
	private bool _hasOwner;
	private bool _isOnLeftController;

	public override void _Ready()
	{
		base._Ready();
		this.AssertNotNull(_playerOrigin);
		this.AssertNotNull(_playerCamera);
		this.AssertNotNull(_menu);
		this.AssertNotNull(_menuPivotLeft);
		this.AssertNotNull(_menuPivotRight);
		_appEventService = AppServiceLocator.Get<IAppEventService>();
		// If the viewport's scene is not an InSessionMenu, the method returns before subscribing
		// the pointer event and before setting _menuPivot, which stays null until MoveTo assigns
		// it.
		_inSessionMenu = _menu.GetSceneInstance() as InSessionMenu;

		if (_inSessionMenu == null)
		{
			Log.Write("No InSessionMenu instance found!", LogLevel.Error);
			return;
		}
		_inSessionMenu.OnLaserPointerPressed += ToggleRemotePointer;
		_menuPivot = _menuPivotLeft;
	}

	public override void _Process(double delta)
	{
		// Only follows while owned; HideUI nulls _controller, which stops the follow.
		if (_controller != null)
		{
			Vector3 cameraPosition = _playerCamera.GlobalTransform.Origin;
			Vector3 menuPosition = GlobalTransform.Origin;
			Vector3 desiredMenuPosition = _menuPivot.GlobalTransform.Origin;

			Vector3 directionToCamera = cameraPosition - menuPosition;
			// Zeroing Y limits the turn to yaw, so the menu does not tilt when the camera is
			// higher or lower.
			directionToCamera.Y = 0f;

			// Skips the turn when the camera is almost straight above or below, where the
			// flattened direction is near zero and cannot be normalized.
			if (directionToCamera.LengthSquared() > 0.000001f)
			{
				directionToCamera = directionToCamera.Normalized();

				// LookingAt aims -Z at the given direction; passing the direction away from the
				// camera leaves +Z facing the player.
				Basis newLookingAtBasis = Basis.LookingAt(-directionToCamera, Vector3.Up);
				GlobalTransform = new Transform3D(
					GlobalBasis.Slerp(newLookingAtBasis, 1f - _smoothing),
					menuPosition.Lerp(desiredMenuPosition, 1f - _smoothing)
				);
			}
		}
	}

	public override void PressButton(XrHandController controller, bool isLeftController)
	{
		var targetPivot = isLeftController ? _menuPivotLeft : _menuPivotRight;
		// Same hand as the current owner toggles; a press from the other hand, or with no owner,
		// moves the menu there and shows it.
		if (_hasOwner && _isOnLeftController == isLeftController)
		{
			if (Visible)
				HideUI();
			else
			{
				MoveTo(targetPivot, controller, isLeftController);
				ShowInternal();
			}
		}
		else
		{
			MoveTo(targetPivot, controller, isLeftController);
			ShowInternal();
		}
	}
	
	public override void EnsureOffOnSide(bool isLeftController)
	{
		// Hides only when shown on the named side; the other hand's menu is left alone.
		if (Visible && _hasOwner && _isOnLeftController == isLeftController)
			HideUI();
	}
	
    private void MoveTo(Node3D newParent, XrHandController controller, bool isLeft)
    {
	    _menuPivot = newParent;
        // Passing false keeps the local transform, so the menu takes its offset relative to the
        // new pivot.
        if (GetParent() != _menuPivot)
            Reparent(_menuPivot, false);
        _controller       = controller;
        _isOnLeftController = isLeft;
        _hasOwner         = true;
    }

    public override void HideUI()
    {
        if (!Visible)
	        return;
        SetVisible(false);
        Reparent(_playerOrigin, false);
        _controller = null;
        _hasOwner = false;
    }

    private void ShowInternal()
    {
        SetVisible(true);
    }

	private void ToggleRemotePointer(bool isVisible)
	{
		if (_controller == null)
		{
			Log.Write("ControllerMenu.ToggleRemotePointer:" +
			          " No _controller is currently active. Can't determine which laser pointer to toggle.", LogLevel.Warning);
			return;
		}

		// A right-hand tracker toggles the Left pointer type and any other hand toggles Right.
		_appEventService.ToggleRemoteLaserPointer(isVisible,
			_controller.GetTrackerHand() == XRPositionalTracker.TrackerHand.Right
				? LaserPointerTypes.Left
				: LaserPointerTypes.Right);
	}
}
