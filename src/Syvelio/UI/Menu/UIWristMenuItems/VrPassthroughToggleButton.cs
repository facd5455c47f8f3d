/*
 * Wrist-menu button that flips VR passthrough on and off through a service fetched from the
 * service locator when the button is created.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Lobby;
using Syvelio.Player.VR;
using System;

namespace Syvelio.UI.Menu.UIWristMenuItems {
    public partial class VrPassthroughToggleButton : UIWristButton {

        private readonly IVrPassthroughService _vrPassthroughService = AppServiceLocator.Get<IVrPassthroughService>();
        
        public override void ConnectButton(UIWristMenu.WristType wristType, DialogManager dialogManager, IAppEventService appEventService) {
            // A PC wrist menu is rejected with an exception; any other wrist type just gets the
            // Pressed handler.
            if (wristType == UIWristMenu.WristType.PC)
                throw new ArgumentException(
                    "VR passthrough toggle button should not be added to PC menu");

            Pressed += ToggleVrPassthrough;
        }

        private void ToggleVrPassthrough() {
            // Each press reads the current state from the service and writes back its inverse, so
            // no local copy can drift out of step.
            _vrPassthroughService.IsPassthroughEnabled = !_vrPassthroughService.IsPassthroughEnabled;
        }
    }
}
