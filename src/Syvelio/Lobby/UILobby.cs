/*
 * Presents the lobby menus one screen at a time and passes the player's choices upward as events
 * for a parent to act on. _Ready checks that every exported screen reference is set, gets the
 * authentication and settings services from the service locator, and wires each child screen's
 * events either to a screen switch or to a handler that raises this class's matching event.
 * InitializeScreen depends on the services fetched in _Ready, so it must run after it; it picks
 * the first screen the player sees. SetActiveScreen hides and disables every screen, then shows,
 * enables and usually refreshes the chosen one. The join handlers switch to the loading screen
 * after they forward a request, while the create, delete and login handlers only forward it.
 */
using System;
using Godot;
using Godot.Collections;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.UI.Lobby;
using Array = Godot.Collections.Array;

namespace Syvelio.Lobby;

/// <summary>
/// Main menu user interface for the player to interact with.
/// </summary>
public partial class UILobby : Control
{
    // References to the various UI elements
    [Export]
    private Control _loadingUi;
    [Export]
    private UILogin _loginUi;
    [Export]
    private UIWorkspaceSelector _workspaceSelectorUi;
    [Export]
    private UILanWorkspaceSelector _lanWorkspaceSelectorUi;
    [Export]
    private UICreateWorkspace _workspaceCreatorUi;
    [Export]
    private UICreateLanWorkspace _lanWorkspaceCreatorUi;
    [Export]
    private UICreateSingleplayerSession _singleplayerSessionCreatorUi;
    [Export]
    private UIJoinSessionPin _joinWithPinUi;
    [Export]
    private UISettings _settingsUi;
    [Export]
    private UILicenses _licensesUi;
    [Export]
    private UIWelcomeScreen _welcomeScreen;
    /// <summary>
    /// The container that the ErrorDialog screen shows and hides; SetActiveScreen never touches
    /// _errorDialog directly, so the dialog is seen only through this parent.
    /// </summary>
    [Export]
    private Control _errorDialogParentUi;
    /// <summary>
    /// Gets its text and buttons from PopulateErrorDialog.
    /// </summary>
    [Export]
    private UILobbyErrorPopup _errorDialog;
    [Export]
    private UIPlayerName _playerName;
    
    // Cloud integration
    private ICloudAuthentication _cloudAuthentication;
    /// <summary>
    /// These service fields stay null until _Ready assigns them, so the navigation helpers that
    /// read them must not run earlier.
    /// </summary>
    private Syvelio.Settings.Player.ILocalPlayerSettingsService _localPlayerSettings;
    private Syvelio.Settings.App.IPlatformSettings _platformSettings;

    /// <summary>
    /// Each value matches one case in SetActiveScreen; a new value also needs a new case there, or
    /// SetActiveScreen throws.
    /// </summary>
    public enum ScreenType
    {
        Loading,
        Login,
        WorkspaceSelector,
        LanWorkspaceSelector,
        WorkspaceCreator,
        LanWorkspaceCreator,
        SingleplayerSessionCreator,
        JoinWithPin,
        Settings,
        Licenses,
        Welcome,
        ErrorDialog,
        PlayerName,
    }
    
    public override void _Ready()
    {
        // Failing here, before any event is subscribed, reports a missing scene reference at
        // startup instead of at the first button press.
        AssertionExceptionCustom.AssertNotNull(this, _loadingUi);
        AssertionExceptionCustom.AssertNotNull(this, _loginUi);
        AssertionExceptionCustom.AssertNotNull(this, _workspaceSelectorUi);
        AssertionExceptionCustom.AssertNotNull(this, _lanWorkspaceSelectorUi);
        AssertionExceptionCustom.AssertNotNull(this, _workspaceCreatorUi);
        AssertionExceptionCustom.AssertNotNull(this, _lanWorkspaceCreatorUi);
        AssertionExceptionCustom.AssertNotNull(this, _singleplayerSessionCreatorUi);
        AssertionExceptionCustom.AssertNotNull(this, _joinWithPinUi);
        AssertionExceptionCustom.AssertNotNull(this, _settingsUi);
        AssertionExceptionCustom.AssertNotNull(this, _licensesUi);
        AssertionExceptionCustom.AssertNotNull(this, _welcomeScreen);
        AssertionExceptionCustom.AssertNotNull(this, _errorDialogParentUi);
        AssertionExceptionCustom.AssertNotNull(this, _errorDialog);
        AssertionExceptionCustom.AssertNotNull(this, _playerName);

        // Each service is looked up once and kept for the life of the control.
        _cloudAuthentication = AppServiceLocator.Get<ICloudAuthentication>();
        _localPlayerSettings = AppServiceLocator.Get<Syvelio.Settings.Player.ILocalPlayerSettingsService>();
        _platformSettings = AppServiceLocator.Get<Syvelio.Settings.App.IPlatformSettings>();

        // Login
        _loginUi.OnError += (e) => OnError?.Invoke(e);
        // When LAN is disabled, the offline path goes straight to the singleplayer creator (see
        // OpenOfflineMenu).
        _loginUi.OnOfflineButtonPressed += OpenOfflineMenu;
        _loginUi.EditSettingsPressed += () =>
        {
            SetActiveScreen(ScreenType.Settings);
        };
        _loginUi.LoginWithSavedCredentials += OnLoginWithSavedCredentials;

        // Workspace selector
        _workspaceSelectorUi.JoinSessionPressed += OnJoinSessionRequested;
        _workspaceSelectorUi.DeleteSessionPressed += OnDeleteSessionRequested;
        _workspaceSelectorUi.AddSessionPressed += () =>
        {
            SetActiveScreen(ScreenType.WorkspaceCreator);
        };
        _workspaceSelectorUi.JoinWithPinPressed += () =>
        {
            SetActiveScreen(ScreenType.JoinWithPin);
        };
        _workspaceSelectorUi.EditSettingsPressed += () =>
        {
            SetActiveScreen(ScreenType.Settings);
        };
        // Each child's error is relayed through a lambda, which reads OnError when the error
        // happens, so handlers added after _Ready still receive it.
        _workspaceSelectorUi.OnError += (e) => OnError?.Invoke(e);

        // LAN Workspace selector
        _lanWorkspaceSelectorUi.JoinSessionPressed += OnJoinLanSessionRequested;
        _lanWorkspaceSelectorUi.GoBackPressed += () =>
        {
            SetActiveScreen(ScreenType.Login);
        };
        _lanWorkspaceSelectorUi.AddSessionPressed += () =>
        {
            SetActiveScreen(ScreenType.LanWorkspaceCreator);
        };
        _lanWorkspaceSelectorUi.SingleplayerPressed += () =>
        {
            SetActiveScreen(ScreenType.SingleplayerSessionCreator);
        };
        _lanWorkspaceSelectorUi.OnError += (e) => OnError?.Invoke(e);

        // Workspace creator
        _workspaceCreatorUi.CreatePressed += OnCreateSessionRequested;
        _workspaceCreatorUi.CancelPressed += () =>
        {
            SetActiveScreen(ScreenType.WorkspaceSelector);
        };

        // LAN Workspace creator
        _lanWorkspaceCreatorUi.CreatePressed += OnCreateLanSessionRequested;
        _lanWorkspaceCreatorUi.CancelPressed += () =>
        {
            SetActiveScreen(ScreenType.LanWorkspaceSelector);
        };

        // Singleplayer session creator
        _singleplayerSessionCreatorUi.CreatePressed += OnCreateSingleplayerSessionRequested;
        _singleplayerSessionCreatorUi.CancelPressed += () =>
        {
            // This cancel target mirrors OpenOfflineMenu, so the player returns to the screen they
            // came from. With LAN disabled, that screen was skipped on the way in, so cancel goes
            // back to login.
            SetActiveScreen(_platformSettings.EnableLan ? ScreenType.LanWorkspaceSelector : ScreenType.Login);
        };

        // Join with pin
        _joinWithPinUi.CancelPressed += () =>
        {
            SetActiveScreen(ScreenType.WorkspaceSelector);
        };
        _joinWithPinUi.JoinSessionWithPinRequested += OnJoinSessionWithPinRequested;
        
        // Settings
        _settingsUi.SaveSettingsPressed += OpenMainScreen;
        _settingsUi.CancelPressed += OpenMainScreen;
        _settingsUi.LicensesPressed += () =>
        {
            SetActiveScreen(ScreenType.Licenses);
        };
        _settingsUi.OnDeviceProfileError += (e) => OnError?.Invoke(e);
        _settingsUi.AiDisclaimerPressed += SettingsUiOnAiDisclaimerPressed;
        
        // Licenses
        _licensesUi.GoBackPressed += () =>
        {
            SetActiveScreen(ScreenType.Settings);
        };

        // Welcome
        if (AppServiceLocator.Get<Syvelio.Settings.App.ICloudSettings>().UseDeviceLoginFlow)
        {
            // The device-flag check runs once in _Ready, so changing UseDeviceLoginFlow afterwards
            // does not rewire the welcome screen.
            _welcomeScreen.SubmitPressed += OpenPlayerNameScreen;
        }
        else
        {
            _welcomeScreen.SubmitPressed += OpenMainScreen;
        }

        // After the name is saved, the player goes to the main screen through the same login check
        // as the other paths.
        _playerName.SavePressed += OpenMainScreen;
        _playerName.OnDeviceProfileError += (e) => OnError?.Invoke(e);
    }
    
    /// <summary>
    /// The welcome screen appears while the "FirstLaunch" key is absent from local player settings.
    /// This method never writes that key, so the welcome screen keeps returning until some other
    /// code saves it.
    /// </summary>
    public void InitializeScreen()
    {
        // Check if we have local device save data -- if not, we should show the welcome page.
        if (_localPlayerSettings.HasKey("FirstLaunch") == false)
        {
            SetActiveScreen(ScreenType.Welcome);
        }
        else
        {
            OpenMainScreen();
        }
    }

    /// <summary>
    /// True only while the login screen is the last one chosen in SetActiveScreen, because every
    /// switch hides the login UI unless the target is Login.
    /// </summary>
    public bool IsInLoginScreen()
    {
        AssertionExceptionCustom.AssertNotNull(this, _loginUi);
        
        return _loginUi.IsVisible();
    }

    /// <summary>
    /// A player who is not signed in is sent to login instead, because the name screen needs an
    /// authenticated account.
    /// </summary>
    private void OpenPlayerNameScreen()
    {
        SetActiveScreen(_cloudAuthentication.IsLoggedIn ? ScreenType.PlayerName : ScreenType.Login);
    }

    /// <summary>
    /// The cloud selector is reachable only while logged in; otherwise, login is shown.
    /// </summary>
    private void OpenMainScreen()
    {
        SetActiveScreen(
            _cloudAuthentication.IsLoggedIn 
            ? ScreenType.WorkspaceSelector 
            : ScreenType.Login
        );
    }
    
    /// <summary>
    /// With LAN on, the LAN selector opens; otherwise, the singleplayer creator opens, because it
    /// is the only offline mode left.
    /// </summary>
    private void OpenOfflineMenu()
    {
        SetActiveScreen(_platformSettings.EnableLan ? ScreenType.LanWorkspaceSelector : ScreenType.SingleplayerSessionCreator);
    }
    
    /// <summary>
    /// The event is raised first and the loading screen is set afterwards. If a subscriber switches
    /// screens synchronously, for example to show an error, that switch is overwritten by Loading.
    /// </summary>
    private void OnJoinSessionRequested(string roomContainerId, string roomInstanceId, string language, string roomTitle, string joinCode)
    {
        // Propagate the request to the parent control
        JoinSessionRequested?.Invoke(roomContainerId, roomInstanceId, language, roomTitle, joinCode);

        // Navigate to the loading UI
        SetActiveScreen(ScreenType.Loading);
    }

    private void OnJoinSessionWithPinRequested(string roomPin)
    {
        // Propagate the request to the parent MainControl control
        JoinSessionWithPinRequested?.Invoke(roomPin);

        // Navigate to the loading UI
        SetActiveScreen(ScreenType.Loading);
    }

    private void OnJoinLanSessionRequested(string creatorIp, string scenarioPath)
    {
        // Propagate the request to the parent MainControl control
        JoinLanSessionRequested?.Invoke(creatorIp, scenarioPath);

        // Navigate to the loading UI
        SetActiveScreen(ScreenType.Loading);
    }
    
    /// <summary>
    /// Only forwards the request; the selector stays visible and is not refreshed here.
    /// </summary>
    private void OnDeleteSessionRequested(string roomContainerId)
    {
        DeleteSessionRequested?.Invoke(roomContainerId);
    }

    /// <summary>
    /// The create handlers leave the current screen unchanged, so the parent decides what to show
    /// next.
    /// </summary>
    private void OnCreateSessionRequested(string sessionName, string language, ScenarioResponse scenario)
    {
        CreateSessionRequested?.Invoke(sessionName, language, scenario);
    }

    private void OnCreateLanSessionRequested(string sessionTitle, string scenarioPath)
    {
        CreateLanSessionRequested?.Invoke(sessionTitle, scenarioPath);
    }

    private void OnCreateSingleplayerSessionRequested(string scenarioPath, string language)
    {
        CreateSingleplayerSessionRequested?.Invoke(scenarioPath, language);
    }

    private void OnLoginWithSavedCredentials()
    {
        LoginWithSavedCredentials?.Invoke();
    }

    /// <summary>
    /// Every screen is reset first, so whichever screen was active before, exactly one screen ends
    /// up visible and processing. Example: going from LanWorkspaceSelector to Settings hides the
    /// LAN list, stops its auto refresh, then shows Settings and calls its Refresh.
    /// </summary>
    public void SetActiveScreen(ScreenType screenType)
    {
        AssertionExceptionCustom.AssertNotNull(this, _loginUi);
        AssertionExceptionCustom.AssertNotNull(this, _loadingUi);
        AssertionExceptionCustom.AssertNotNull(this, _workspaceSelectorUi);
        AssertionExceptionCustom.AssertNotNull(this, _lanWorkspaceSelectorUi);
        AssertionExceptionCustom.AssertNotNull(this, _workspaceCreatorUi);
        AssertionExceptionCustom.AssertNotNull(this, _lanWorkspaceCreatorUi);
        AssertionExceptionCustom.AssertNotNull(this, _singleplayerSessionCreatorUi);
        AssertionExceptionCustom.AssertNotNull(this, _joinWithPinUi);
        AssertionExceptionCustom.AssertNotNull(this, _settingsUi);
        AssertionExceptionCustom.AssertNotNull(this, _licensesUi);
        AssertionExceptionCustom.AssertNotNull(this, _welcomeScreen);
        AssertionExceptionCustom.AssertNotNull(this, _errorDialogParentUi);
        AssertionExceptionCustom.AssertNotNull(this, _playerName);

        // Hide all screens and disable processing
        _loadingUi.Hide();
        // Disabled stops _Process, input and timers on the hidden screen and its children, so a
        // hidden screen cannot react to input.
        _loadingUi.ProcessMode = ProcessModeEnum.Disabled;
        
        _loginUi.Hide();
        _loginUi.ProcessMode = ProcessModeEnum.Disabled;
        
        _workspaceSelectorUi.Hide();
        _workspaceSelectorUi.ProcessMode = ProcessModeEnum.Disabled;
        
        _lanWorkspaceSelectorUi.Hide();
        _lanWorkspaceSelectorUi.ProcessMode = ProcessModeEnum.Disabled;
        // Auto refresh is switched off on every call and switched on again only in the
        // LanWorkspaceSelector case, so LAN polling never continues behind another screen.
        _lanWorkspaceSelectorUi.EnableAutoRefresh(false);
        
        _workspaceCreatorUi.Hide();
        _workspaceCreatorUi.ProcessMode = ProcessModeEnum.Disabled;
        
        _lanWorkspaceCreatorUi.Hide();
        _lanWorkspaceCreatorUi.ProcessMode = ProcessModeEnum.Disabled;
        
        _singleplayerSessionCreatorUi.Hide();
        _singleplayerSessionCreatorUi.ProcessMode = ProcessModeEnum.Disabled;
        
        _joinWithPinUi.Hide();
        _joinWithPinUi.ProcessMode = ProcessModeEnum.Disabled;

        _settingsUi.Hide();
        _settingsUi.ProcessMode = ProcessModeEnum.Disabled;
        
        _licensesUi.Hide();
        _licensesUi.ProcessMode = ProcessModeEnum.Disabled;

        _welcomeScreen.Hide();
        _welcomeScreen.ProcessMode = ProcessModeEnum.Disabled;

        _errorDialogParentUi.Hide();
        _errorDialogParentUi.ProcessMode = ProcessModeEnum.Disabled;

        _playerName.Hide();
        _playerName.ProcessMode = ProcessModeEnum.Disabled;

        switch (screenType)
        {
            // Inherit restores the processing mode of this control's parent rather than forcing
            // the screen to always process.
            case ScreenType.Loading: _loadingUi.Show(); _loadingUi.ProcessMode = ProcessModeEnum.Inherit; break;
            case ScreenType.Login: _loginUi.Show(); _loginUi.ProcessMode = ProcessModeEnum.Inherit; break;
            // Refresh runs after Show, so each screen reloads its data whenever it is opened
            // instead of keeping what it held from its last visit.
            case ScreenType.WorkspaceSelector: _workspaceSelectorUi.Show(); _workspaceSelectorUi.ProcessMode = ProcessModeEnum.Inherit; _workspaceSelectorUi.UpdateQuickStartMenuState(); _workspaceSelectorUi.Refresh(); break;
            // The list is refreshed once at once, then auto refresh keeps it current while this
            // screen stays active.
            case ScreenType.LanWorkspaceSelector: _lanWorkspaceSelectorUi.Show(); _lanWorkspaceSelectorUi.ProcessMode = ProcessModeEnum.Inherit; _lanWorkspaceSelectorUi.Refresh(); _lanWorkspaceSelectorUi.EnableAutoRefresh(true); break;
            case ScreenType.WorkspaceCreator: _workspaceCreatorUi.Show(); _workspaceCreatorUi.ProcessMode = ProcessModeEnum.Inherit; _workspaceCreatorUi.Refresh(); break;
            case ScreenType.LanWorkspaceCreator: _lanWorkspaceCreatorUi.Show(); _lanWorkspaceCreatorUi.ProcessMode = ProcessModeEnum.Inherit; _lanWorkspaceCreatorUi.Refresh(); break;
            case ScreenType.SingleplayerSessionCreator: _singleplayerSessionCreatorUi.Show(); _singleplayerSessionCreatorUi.ProcessMode = ProcessModeEnum.Inherit; _singleplayerSessionCreatorUi.Refresh(); break;
            case ScreenType.JoinWithPin: _joinWithPinUi.Show(); _joinWithPinUi.ProcessMode = ProcessModeEnum.Inherit; _joinWithPinUi.Refresh(); break;
            case ScreenType.Settings: _settingsUi.Show(); _settingsUi.ProcessMode = ProcessModeEnum.Inherit; _settingsUi.Refresh(); break;
            case ScreenType.Licenses: _licensesUi.Show(); _licensesUi.ProcessMode = ProcessModeEnum.Inherit; break;
            case ScreenType.Welcome: _welcomeScreen.Show(); _welcomeScreen.ProcessMode = ProcessModeEnum.Inherit; _welcomeScreen.Refresh(); break;
            case ScreenType.ErrorDialog: _errorDialogParentUi.Show(); _errorDialogParentUi.ProcessMode = ProcessModeEnum.Inherit; break;
            case ScreenType.PlayerName: _playerName.Show(); _playerName.ProcessMode = ProcessModeEnum.Inherit; _playerName.Refresh(); break;
            // This case is reached only by a value outside the declared enum members, such as an
            // integer cast to ScreenType. All screens stay hidden when it throws.
            default: throw new ArgumentOutOfRangeException(nameof(screenType), screenType, @"Unknown screen type");
        }
    }

    /// <summary>
    /// Only fills in the dialog; callers still call SetActiveScreen(ScreenType.ErrorDialog) to show
    /// it. Buttons left null are passed through to the popup as null.
    /// </summary>
    public void PopulateErrorDialog(string title, string message, 
        (string text, Action action)? okButton = null, 
        (string text, Action action)? optionalButton = null, 
        (string text, Action action)? optionalButton2 = null)
    {
        AssertionExceptionCustom.AssertNotNull(this, _errorDialog);

        _errorDialog.Populate(title, message, okButton, optionalButton, optionalButton2);
    }

    /// <summary>
    /// Used to raise exceptions from the login, selector, settings and player-name screens to a
    /// single handler.
    /// </summary>
    public delegate void ErrorHandler(Exception exception);
    public event ErrorHandler OnError;

    /// <summary>
    /// These events reuse the child screens' delegate types, so the handlers above can forward the
    /// arguments unchanged.
    /// </summary>
    public event UICreateWorkspace.CreatePressedHandler CreateSessionRequested;
    public event UICreateLanWorkspace.CreatePressedHandler CreateLanSessionRequested;
    public event UICreateSingleplayerSession.CreatePressedHandler CreateSingleplayerSessionRequested;
    public event UIWorkspaceSelector.JoinSessionRequestedHandler JoinSessionRequested;
    public event UIWorkspaceSelector.DeleteSessionRequestedHandler DeleteSessionRequested;
    /// <summary>
    /// The argument is the PIN entered by the player.
    /// </summary>
    public event Action<string> JoinSessionWithPinRequested;
    /// <summary>
    /// The arguments are the creator's IP and the scenario path, in the order the LAN selector
    /// supplies them.
    /// </summary>
    public event Action<string, string> JoinLanSessionRequested;
    /// <summary>
    /// Raised when the login screen asks to sign in with stored credentials. This class does no
    /// authentication itself.
    /// </summary>
    public event Action LoginWithSavedCredentials;

    /// <summary>
    /// Opens a shared dialog with the AI disclaimer header and message keys instead of switching
    /// lobby screens, so the settings screen stays active underneath.
    /// </summary>
    private void SettingsUiOnAiDisclaimerPressed()
    {
        // If no dialog manager instance exists, the press does nothing.
        DialogManagerSingleton.Instance?.ShowDialog(
            "AI_DISCLAIMER_HEADER",
            "AI_DISCLAIMER_MESSAGE",
            onConfirmPressed: () =>
            {
                DialogManagerSingleton.Instance.HideDialog();
            },
            null,
            true
        );
    }
}
