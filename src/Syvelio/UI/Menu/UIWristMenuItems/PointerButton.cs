/*
 * Turns a remote laser pointer on and off with each press, tracking the on state locally and
 * updating the button's icons to match. The pointer is given to the hand opposite the wrist: a
 * right wrist menu uses the left pointer, and any other wrist keeps the right one.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Lobby;
using Syvelio.UI.Pointer;

namespace Syvelio.UI.Menu.UIWristMenuItems;

public partial class PointerButton : UIWristButton
{
    [Export] private XRController3D _controller;
    private IAppEventService _appEventService;
    private LaserPointerTypes _laserPointerTypes = LaserPointerTypes.Right; // Default to right
    private bool _isOn;

    public override void ConnectButton(UIWristMenu.WristType wristType, DialogManager dialogManager, IAppEventService appEventService)
    {
        _appEventService = appEventService;
        Pressed += OnTogglePointer;

        if (wristType == UIWristMenu.WristType.Right)
        {
            _laserPointerTypes = LaserPointerTypes.Left; // Since it is a right wrist menu, need to show by the left controller
        }
    }

    private void OnTogglePointer()
    {
        _isOn = !_isOn;
        // The icons receive the inverse of the state: after the first press _isOn is true, so
        // SetIconsAndLabel gets false.
        SetIconsAndLabel(!_isOn);
        _appEventService.ToggleRemoteLaserPointer(_isOn, _laserPointerTypes);
    }
}
