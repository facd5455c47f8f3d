/*
 * Toggles the microphone on press and keeps the button's icons and label in step with the
 * microphone state. The service comes from the service locator, not from ConnectButton's
 * arguments.
 */
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.UI.Menu;
using Syvelio.Foundation;
using Syvelio.Lobby;
using TordaTix;

namespace Syvelio.UI.Menu.UIWristMenuItems;

public partial class MuteButton : UIWristButton { 

    
    private IMicrophoneService _microphoneService;
    
    public override void ConnectButton(UIWristMenu.WristType wristType, DialogManager dialogManager, IAppEventService appEventService)
    {
        _microphoneService = AppServiceLocator.Get<IMicrophoneService>();
        _microphoneService.OnMicrophoneToggle += MicrophoneServiceOnOnMicrophoneToggle;
        Pressed += ToggleMute;
        
        // Sets the starting look from the current state before any toggle event arrives.
        SetIconsAndLabel(_microphoneService.IsMicrophoneEnabled);
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // Relies on ConnectButton having run, since that is where _microphoneService is set.
        _microphoneService.OnMicrophoneToggle -= MicrophoneServiceOnOnMicrophoneToggle;
        Pressed -= ToggleMute;
    }

    private void MicrophoneServiceOnOnMicrophoneToggle(bool obj)
    {
        // Reads the state back from the service rather than using the event argument.
        SetIconsAndLabel(_microphoneService.IsMicrophoneEnabled);
    }

    private void ToggleMute()
    {
        _microphoneService.ToggleMicrophone();
    }
}
