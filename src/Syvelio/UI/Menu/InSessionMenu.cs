/*
 * Drives an in-session menu with a mute toggle, a laser-pointer toggle and three actions (quit,
 * exit to lobby, return to start) that run only through a shared confirm button. _Ready must run
 * first, because it checks the exported nodes, fetches services from the service locator and wires
 * the button handlers. After that, each action button rebinds the confirm button, so that the
 * confirm button carries at most one of these actions at a time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.UI.Pointer;
using TordaTix;

namespace Syvelio.UI.Menu;

public partial class InSessionMenu : Control
{
    [Export] private Button? _muteButton;
    [Export] private Button? _laserPointerButton;
    [Export] private Button? _returnToStart;
    [Export] private Button? _settingsButton;
    [Export] private Button? _exitToLobbyButton;
    [Export] private Button? _quitButton;
    [Export] private Button? _confirmButton;
    [Export] private Texture2D? _mutedIcon;
    [Export] private Texture2D? _unmutedIcon;
    
    /// <summary>
    /// The action button whose handler is currently attached to the confirm button, or null when
    /// none is.
    /// </summary>
    private Button? _previousConfirmButton;
    private bool _isMuted;
    /// <summary>
    /// Local on/off state of the laser pointer; it starts false, so the first press turns the
    /// pointer on.
    /// </summary>
    private bool _shouldShowLaserPointer;

    private IAppEventService? _appEventService;
    private IPlatformInfo? _platformInfo;
    private IMicrophoneService? _microphoneService;

    /// <summary>
    /// Raised only on XR devices, with the new laser-pointer state; on other platforms the toggle
    /// goes to the event service instead.
    /// </summary>
    public event Action<bool>? OnLaserPointerPressed;
    
    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull( this, _muteButton );
        AssertionExceptionCustom.AssertNotNull( this, _laserPointerButton );
        AssertionExceptionCustom.AssertNotNull( this, _returnToStart );
        AssertionExceptionCustom.AssertNotNull( this, _settingsButton );
        AssertionExceptionCustom.AssertNotNull( this, _exitToLobbyButton );
        AssertionExceptionCustom.AssertNotNull( this, _quitButton );
        AssertionExceptionCustom.AssertNotNull( this, _mutedIcon );
        AssertionExceptionCustom.AssertNotNull( this, _unmutedIcon );
        AssertionExceptionCustom.AssertNotNull( this, _confirmButton );
        
        // The handlers below dereference these services with the null-forgiving operator, so they
        // rely on _Ready having run.
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _microphoneService = AppServiceLocator.Get<IMicrophoneService>();
        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();
        
        _muteButton.Pressed += OnMutePressed;
        _laserPointerButton.Pressed += ToggleLaserPointer;
        _returnToStart.Pressed += SetupReturnToStartButtonPressed;
        _exitToLobbyButton.Pressed += SetupExitToLobbyButtonPressed;
        _quitButton.Pressed += SetupQuitButtonPressed;
    }

    private void OnMutePressed()
    {
        AssertionExceptionCustom.AssertNotNull( this, _muteButton );
        
        _microphoneService!.ToggleMicrophone();

        // The icon is read back from the service after the toggle, so it follows the service's
        // actual microphone state rather than a local flag.
        _muteButton.Icon = _microphoneService.IsMicrophoneEnabled ? _unmutedIcon: _mutedIcon;
    }

    private void ToggleLaserPointer()
    {
        _shouldShowLaserPointer = !_shouldShowLaserPointer;
        
        // On non-XR platforms the toggle is sent to the event service as a PC pointer and the
        // method returns, so OnLaserPointerPressed listeners are not notified.
        if ( _platformInfo!.IsXrDevice == false )
        {
            _appEventService!.ToggleRemoteLaserPointer( _shouldShowLaserPointer, LaserPointerTypes.PC );
            
            return;
        }

        OnLaserPointerPressed?.Invoke( _shouldShowLaserPointer );
    }

    private void OnConfirmButtonAppear( Button button )
    {
        // A repeat press of the same action button is ignored. Without this check the handler
        // would be added twice and the action would run twice per confirm press.
        if ( _previousConfirmButton != null && _previousConfirmButton == button ) return;

        // Example: pressing Quit and then Exit to lobby removes Quit from the confirm button
        // before ExitToLobby is added, so confirming then only exits to the lobby.
        ResetConfirmButton();
        
        SetupConfirmButton( button );
    }

    private void ResetConfirmButton()
    {
        // Detaches whichever action the recorded button attached. When nothing is recorded, no
        // branch matches and only the record is cleared.
        if ( _previousConfirmButton == _quitButton )
        {
            _confirmButton!.Pressed -= Quit;
        }
        else if ( _previousConfirmButton == _exitToLobbyButton )
        {
            _confirmButton!.Pressed -= ExitToLobby;
        }
        else if ( _previousConfirmButton == _returnToStart )
        {
            _confirmButton!.Pressed -= ReturnToStart;
        }

        _previousConfirmButton = null;
    }

    private void SetupConfirmButton( Button buttonToSetup )
    {
        if ( buttonToSetup == _quitButton )
        {
            _confirmButton!.Pressed += Quit;
        }
        else if ( buttonToSetup == _exitToLobbyButton )
        {
            _confirmButton!.Pressed += ExitToLobby;
        }
        else if ( buttonToSetup == _returnToStart )
        {
            _confirmButton!.Pressed += ReturnToStart;
        }
        
        // The button is recorded even if it matches no branch, in which case the confirm button
        // carries no action.
        _previousConfirmButton = buttonToSetup;
    }
    
    

    private void Quit()
    {
        _appEventService!.QuitApp();
    }
    
    private void ExitToLobby()
    {
        _appEventService!.ExitToLobby();
    }
    
    private void ReturnToStart()
    {
        _appEventService!.ResetToStart();
    }

    /// <summary>
    /// Each action button only arms the confirm button; the action itself waits for a confirm
    /// press.
    /// </summary>
    private void SetupQuitButtonPressed()
    {
        OnConfirmButtonAppear( _quitButton! );
    }
    
    private void SetupExitToLobbyButtonPressed()
    {
        OnConfirmButtonAppear( _exitToLobbyButton! );
    }

    private void SetupReturnToStartButtonPressed()
    {
        OnConfirmButtonAppear( _returnToStart! );
    }
    
}
