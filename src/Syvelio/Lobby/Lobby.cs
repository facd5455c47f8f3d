/*
 * Runs the lobby screen. In _Ready it resolves the cloud, session, settings and UI services, then
 * subscribes to the UI's requests and to login and logout. LAN requests go to the app event
 * service, and singleplayer requests are re-raised as an event. Online requests make async cloud
 * calls that all end in OnJoinSessionRequested, which picks a room instance, asks for a hosted
 * server and raises JoinSessionRequested. Async failures go through
 * LogExceptionAndShowErrorDialog, which picks a localized dialog by exception type. A shared
 * CancellationTokenSource, cancelled in _ExitTree, stops pending requests once the node has left
 * the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Cloud;
using System.Threading;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Utilities;
using Syvelio.Foundation.Observability;
using Syvelio.Localization;
using Syvelio.Session;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;

namespace Syvelio.Lobby;

public partial class Lobby : Node
{
    /// <summary>
    /// _ui and _spawnPoint are set in the editor, and _Ready asserts both before any service is
    /// touched.
    /// </summary>
    [Export] private UILobby _ui;
    [Export] private Node3D _spawnPoint;

    /// <summary>
    /// Wait before the "taking a while" dialog appears during an online join; the timer that uses
    /// it only runs when offline mode is enabled.
    /// </summary>
    private const double JoinSingleplayerFallbackTimeoutSeconds = 10.0;

    private ICloudSettings _cloudSettings;
    private ICloudClient _cloudClient;
    private ISessionService _sessionService;
    private ICloudAuthentication _cloudAuthentication;
    private IAppLaunchContext _appLaunchContext;
    private ILocalPlayerSettingsService _localPlayerSettings;
    private ILocalPlayerInfoService _localPlayerInfoService;
    private ILocalizationService _localizationService;
    private IAppEventService _appEventService;
    /// <summary>
    /// One timer serves every join attempt: OnJoinSessionRequested attaches its timeout handler per
    /// attempt and detaches it in its finally block.
    /// </summary>
    private Godot.Timer _singleplayerFallbackTimer;
    private IPlatformSettings _platformSettings;
    /// <summary>
    /// Cancelled once in _ExitTree and never recreated, so any request still running after that
    /// sees a cancelled token.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();

    /// <summary>
    /// Raised with scenario path, server address, game port and session mode once a hosted room
    /// server has answered; a listener performs the actual connection.
    /// </summary>
    public event JoinSessionRequestedEventHandler JoinSessionRequested;
    public event UICreateSingleplayerSession.CreatePressedHandler StartSingleplayerSessionRequested;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _ui);
        AssertionExceptionCustom.AssertNotNull(this, _spawnPoint);

        // Services are only looked up here, so every handler below assumes _Ready has already run.
        _cloudSettings = AppServiceLocator.Get<ICloudSettings>();
        _cloudClient = AppServiceLocator.Get<ICloudClient>();
        _sessionService = AppServiceLocator.Get<ISessionService>();
        _cloudAuthentication = AppServiceLocator.Get<ICloudAuthentication>();
        _appLaunchContext = AppServiceLocator.Get<IAppLaunchContext>();
        _localPlayerSettings = AppServiceLocator.Get<ILocalPlayerSettingsService>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _localizationService = AppServiceLocator.Get<ILocalizationService>();
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _platformSettings = AppServiceLocator.Get<IPlatformSettings>();
        _localPlayerInfoService.SetSpawnPoint(_spawnPoint);

        _ui.InitializeScreen();
        // Both the authentication service and the UI's saved-credential login route into OnLogin,
        // so it can run more than once.
        _cloudAuthentication.OnLogin += OnLogin;
        _cloudAuthentication.OnLogout += OnLogout;
        _ui.JoinSessionRequested += OnJoinSessionRequested;
        _ui.JoinSessionWithPinRequested += OnJoinSessionWithPinRequested;
        _ui.DeleteSessionRequested += OnDeleteSessionRequested;
        _ui.CreateSessionRequested += OnCreateSessionRequested;
        _ui.CreateLanSessionRequested += OnCreateLanSessionRequested;
        _ui.CreateSingleplayerSessionRequested += OnCreateSingleplayerSessionRequested;
        _ui.JoinLanSessionRequested += OnJoinLanSessionRequested;
        _ui.OnError += LogExceptionAndShowErrorDialog;
        _ui.LoginWithSavedCredentials += OnLogin;
        _appEventService.LobbyLoaded();

        // IgnoreTimeScale keeps a paused or slowed game from stretching the wait; the timer only
        // ticks once it is added as a child.
        _singleplayerFallbackTimer = new Godot.Timer
        {
            Autostart = false,
            IgnoreTimeScale = true,
            OneShot = true,
            WaitTime = JoinSingleplayerFallbackTimeoutSeconds,
        };
        AddChild(_singleplayerFallbackTimer);
    }

    public override void _ExitTree()
    {
        // The authentication events and the tenant-change subscription are detached, because these
        // services can outlive the node.
        // The UI events belong to the exported child.
        _cloudAuthentication.OnLogin -= OnLogin;
        _cloudAuthentication.OnLogout -= OnLogout;
        // The tenant handler is subscribed only on the user-profile path of
        // UpdateLocalPlayerDetails, so this call can run with no matching subscription.
        _localPlayerSettings.Unsubscribe<string>(LocalPlayerSettingsKeys.SelectedTenantId, OnSelectedTenantChanged);
        // After this, token-aware awaits can throw TaskCanceledException, and the explicit
        // IsCancellationRequested checks in OnJoinSessionRequested return before raising events.
        _cancellation.Cancel();
    }

    private void OnCreateLanSessionRequested(string sessionTitle, string scenarioPath)
    {
        // LAN hosting bypasses the cloud entirely; the app event service both hosts and joins.
        _appEventService.HostAndJoinLanSession(sessionTitle, scenarioPath);
    }
    
    /// <summary>
    /// Also reached from the timeout dialog and from the OnlineSessionJoinException dialog; does
    /// nothing if no one subscribes to StartSingleplayerSessionRequested.
    /// </summary>
    protected void OnCreateSingleplayerSessionRequested(string scenarioPath, string language)
    {
        StartSingleplayerSessionRequested?.Invoke(scenarioPath, language);
    }

    private void OnJoinLanSessionRequested(string creatorIp, string scenarioPath)
    {
        _appEventService.JoinLanSession(creatorIp, scenarioPath);
    }

    /// <summary>
    /// No caller awaits this async void handler, so all errors are caught here. The new session is
    /// joined through its default instance, which is why the instance id is null.
    /// </summary>
    private async void OnCreateSessionRequested(string sessionName, string language, ScenarioResponse scenario)
    {
        try
        {
            _ui.SetActiveScreen(UILobby.ScreenType.Loading);
            var session = await _sessionService.CreateSessionWithDefaultInstance(sessionName, scenario, language, _cancellation.Token);
            OnJoinSessionRequested(session.Id, null, language, session.RoomName, session.RoomPin);
        }
        catch (Exception e)
        {
            LogExceptionAndShowErrorDialog(e);
            return;
        }
    }

    /// <summary>
    /// A failed profile fetch is only logged at Info, so launch-argument handling still runs
    /// without player details. A join code takes precedence over a scenario UID. The join handlers
    /// are async void and return at their first await, so the screen switch below runs before the
    /// join completes.
    /// </summary>
    private async void OnLogin()
    {
        try
        {
            try
            {
                await UpdateLocalPlayerDetails(_cloudSettings);
            }
            catch (Exception e)
            {
                Log.Write($"Failed to get user profile: {e.Message}", LogLevel.Info);
            }
            
            if (_appLaunchContext.ShouldImmediatelyJoinSessionViaJoinCode(out var joinCode))
            {
                Log.Write($"Joining session using join code: {joinCode}, from launch arguments.", LogLevel.Info);
                OnJoinSessionWithPinRequested(joinCode);
            }
            else if (_appLaunchContext.ShouldJoinOnlineSession(out var scenarioUid))
            {
                try
                {
                    OnJoinSessionWithScenarioUidRequested(scenarioUid);
                }
                catch (Exception e)
                {
                    LogExceptionAndShowErrorDialog(e);
                }
            }

            try
            {
                // Only leaves the login screen; if another screen is already showing, such as an
                // error dialog, it stays.
                if (_ui.IsInLoginScreen())
                {
                    _ui.SetActiveScreen(UILobby.ScreenType.WorkspaceSelector);
                }
            }
            catch (Exception e)
            {
                LogExceptionAndShowErrorDialog(e);
            }
        }
        catch (Exception ex)
        {
            Log.Write(ex.ToString(), LogLevel.Error);
        }
    }
    
    /// <summary>
    /// Runs on each change of the selected tenant id. It fetches the profile again and applies that
    /// tenant's role. An empty or unknown tenant id leaves the previous role in place.
    /// </summary>
    private async void OnSelectedTenantChanged()
    {
        try
        {
            var userProfile = await _cloudClient.UserProfile.GetUserProfile(_cancellation.Token);
            if (!userProfile.Succeeded || userProfile.Data == null)
            {
                throw new CloudException("Failed to get user profile");
            }

            var tenantId = _localPlayerSettings.GetString(LocalPlayerSettingsKeys.SelectedTenantId);
            if (!string.IsNullOrEmpty(tenantId) && userProfile.Data.TenantRoles.TryGetValue(tenantId, out var userRole))
            {
                _localPlayerInfoService.SetUserRole(userRole);
            }
        }
        catch (CloudException e)
        {
            LogExceptionAndShowErrorDialog(e);
            return;
        }
    }

    private void OnLogout()
    {
        // Dropping the tenant subscription stops tenant changes made while logged out from
        // triggering profile fetches.
        _ui.SetActiveScreen(UILobby.ScreenType.Login);
        _localPlayerSettings.Unsubscribe<string>(LocalPlayerSettingsKeys.SelectedTenantId, OnSelectedTenantChanged);
    }

    private async void OnJoinSessionWithPinRequested(string roomPin)
    {
        try
        {
            var roomContainer = await _sessionService.GetRoomContainerByPin(roomPin);
            // Uses the container's "language" tag and falls back to "en" when the tag is absent.
            var languageCode = roomContainer.Tags.GetValueOrDefault("language", "en");
            OnJoinSessionRequested(roomContainer.Id, null, languageCode, roomContainer.RoomName, roomContainer.RoomPin);
        }
        catch (Exception e)
        {
            LogExceptionAndShowErrorDialog(e);
            return;
        }
    }

    /// <summary>
    /// Looks for a compatible scenario with any version whose SceneUid equals the given UID. If
    /// several scenarios match, the loop keeps the last one. The created session is then joined.
    /// </summary>
    private async void OnJoinSessionWithScenarioUidRequested(string scenarioUid)
    {
        try
        {
            var scenarios = await _sessionService.GetCompatibleScenarios(_cancellation.Token);
            ScenarioResponse jumpedToScenario = null;
            foreach (var scenario in scenarios.Where(scenario => scenario.Versions.Any(scenarioVersion => scenarioVersion.SceneUid == scenarioUid)))
            {
                jumpedToScenario = scenario;
            }

            if (jumpedToScenario == null)
            {
                throw new Exception($"No scenario version is found for the given scenarioUid {scenarioUid}");
            }

            // The session is created under a fixed name in the current app language; the join then
            // uses the container's language tag.
            var roomContainer = await _sessionService.CreateSessionWithDefaultInstance("test", jumpedToScenario, _localizationService.GetAppLanguage(), _cancellation.Token);
            var languageCode = roomContainer.Tags.GetValueOrDefault("language", "en");
            OnJoinSessionRequested(roomContainer.Id, null, languageCode, roomContainer.RoomName, roomContainer.RoomPin);
        }
        catch (Exception e)
        {
            LogExceptionAndShowErrorDialog(e);
            return;
        }
    }

    /// <summary>
    /// Shared join path. A null roomInstanceId selects the default instance. Steps: list instances,
    /// request a hosted server, fetch the scenario, then raise JoinSessionRequested. First throws
    /// when nothing matches, so a container without a default instance ends in the generic error
    /// dialog.
    /// </summary>
    public async void OnJoinSessionRequested(string roomContainerId, string roomInstanceId, string language, string roomTitle, string joinCode)
    {
        string scenarioPath = null;

        try
        {
            // The fallback timer starts before the first await, so the wait covers the whole join,
            // including server hosting.
            if (_platformSettings.EnableOfflineMode)
            {
                _singleplayerFallbackTimer.Timeout += OnSingleplayerFallbackTimeout;
                _singleplayerFallbackTimer.Start();
            }

            _ui.SetActiveScreen(UILobby.ScreenType.Loading);
            var roomInstances = await _sessionService.GetRoomInstancesInSession(roomContainerId, _cancellation.Token);

            var defaultRoomInstance = roomInstances.First(i => i.IsDefault);
            var roomInstance = roomInstanceId == null ? defaultRoomInstance : roomInstances.First(i => i.Id == roomInstanceId);

            // The node may have left the tree during the await; returning here avoids raising
            // events or touching the UI afterwards.
            if (_cancellation.IsCancellationRequested)
            {
                return;
            }

            // Set before the server join so the timeout dialog can offer the singleplayer
            // fallback; while it is still null, that button is omitted.
            scenarioPath = roomInstance.SceneUid;
            var joinResponse = await _sessionService.JoinHostedRoomServer(roomInstance.Id, _cancellation.Token);

            if (_cancellation.IsCancellationRequested)
            {
                return;
            }

            var scenario = await _sessionService.GetScenario(roomInstance);

            if (_cancellation.IsCancellationRequested)
            {
                return;
            }

            StringName lastSpawnPointGroup = null;

            // A remembered spawn point group is only used for non-default instances; joins to the
            // default instance pass null.
            if (!roomInstance.IsDefault && _localPlayerInfoService.TryGetLastSpawnPointGroup(out var lastSpawnPointGroupString))
            {
                lastSpawnPointGroup = new StringName(lastSpawnPointGroupString);
            }

            if (joinResponse.Ip == null)
            {
                throw new Exception("The requested multiplayer server has no IP");
            }

            var serverAddress = joinResponse.Ip;
            // A server with an IP but no game port cannot be joined, so both cases throw into the
            // generic error path.
            var gamePort = joinResponse.GetGamePort() ?? throw new Exception("The requested multiplayer server exposes no game port");
            // Both the default and the chosen instance ids are passed, so the session knows its
            // container's default room even when joining another one.
            var sessionMode = SessionMode.Online(roomContainerId,
                defaultRoomInstance.Id,
                roomInstance.Id,
                roomInstance.RoomName,
                language,
                roomTitle,
                joinCode,
                lastSpawnPointGroup, scenario);

            JoinSessionRequested?.Invoke(scenarioPath, serverAddress, gamePort, sessionMode);
            return;
        }
        catch (TaskCanceledException)
        {
            // Cancellation is expected when the node leaves the tree, so it is logged at Debug
            // with no dialog.
            Log.Write("Join session canceled", LogLevel.Debug);
            return;
        }
        catch (Exception e)
        {
            LogExceptionAndShowErrorDialog(e);
            return;
        }
        finally
        {
            // Defensive: if the request resolved along any path (success, error, or cancellation), tear the
            // timer/subscription down so a callback that fired right before we stopped can't double-trigger.
            if (GodotObject.IsInstanceValid(_singleplayerFallbackTimer) && _platformSettings.EnableOfflineMode)
            {
                _singleplayerFallbackTimer.Stop();
                _singleplayerFallbackTimer.Timeout -= OnSingleplayerFallbackTimeout;
            }
        }

        // A local function, so it captures this call's scenarioPath and language. The += and the
        // -= in finally both convert it over the same closure, so the removal matches the
        // subscription.
        void OnSingleplayerFallbackTimeout()
        {
            if (_cancellation.IsCancellationRequested)
            {
                return;
            }

            _ui.PopulateErrorDialog(
                Tr("TAKING_A_WHILE_TITLE"),
                Tr("TAKING_A_WHILE_MESSAGE"),
                (Tr("KEEP_WAITING"), () =>
                {
                    // The timer is one-shot, so "keep waiting" restarts it for another full wait.
                    _singleplayerFallbackTimer.Start();
                    _ui.SetActiveScreen(UILobby.ScreenType.Loading);
                }),
                (Tr("LABEL_CANCEL"), () =>
                {
                    // Cancel only changes the screen; the pending join keeps running and may still
                    // raise JoinSessionRequested later.
                    _ui.SetActiveScreen(_cloudAuthentication.IsLoggedIn ? UILobby.ScreenType.WorkspaceSelector : UILobby.ScreenType.Login);
                }),
                scenarioPath == null ? null : (Tr("FALLBACK_TO_SINGLEPLAYER"), () => OnCreateSingleplayerSessionRequested(scenarioPath, language)));
            _ui.SetActiveScreen(UILobby.ScreenType.ErrorDialog);
        }
    }

    private async void OnDeleteSessionRequested(string roomContainerId)
    {
        try
        {
            await _sessionService.DeleteSession(roomContainerId, _cancellation.Token);
        }
        catch (Exception e)
        {
            LogExceptionAndShowErrorDialog(e);
            return;
        }
    }

    /// <summary>
    /// Cases are tested top to bottom, so an exception that matches several types gets the dialog
    /// of the first match.
    /// </summary>
    public void LogExceptionAndShowErrorDialog(Exception exception)
    {
        Log.Write($"An error occured and was handled by {nameof(LogExceptionAndShowErrorDialog)}: {exception}", LogLevel.Error);
        switch (exception)
        {
            case CloudErrorCodeException bridgeException:
            {
                // Cloud error codes are turned into title and message by
                // BridgeErrorCodeUserMessages, with this node passed for translation.
                var (title, message) = BridgeErrorCodeUserMessages.ConvertToTitleAndMessage(bridgeException, this);
                ShowErrorDialog(title, message);
                break;
            }
            case ScenarioPreloadException scenarioPreloadException:
                var sceneBadTitle = Tr("SCENE_LOADING_FAILED");
                var sceneBadMessage = string.Format(Tr("SCENE_LOADING_FAILED_INVALID_SCENE"), scenarioPreloadException.ScenarioScenePath);
                ShowErrorDialog(sceneBadTitle,  sceneBadMessage);
                break;
            case DeviceProfileException:
                // For device profile failures, the OK action logs out through the authentication
                // service instead of returning to the previous screen.
                ShowErrorDialog(Tr("WEB_REQUEST_ERROR"), Tr("WEB_REQUEST_ERROR_NOT_LOGGED_IN"), "Ok", () =>
                {
                    _cloudAuthentication.Logout(_cloudClient);
                });
                break;
            case CloudException:
                ShowErrorDialog(Tr("WEB_REQUEST_ERROR"), Tr("WEB_REQUEST_ERROR_NOT_LOGGED_IN"));
                break;
            case ConnectionException:
                ShowErrorDialog(Tr("NO_INTERNET_CONNECTION"), Tr("CHECK_CONNECTION_TRY_AGAIN"));
                break;
            // The singleplayer fallback button is only offered when offline mode is enabled;
            // otherwise this exception falls through to the default dialog.
            case OnlineSessionJoinException onlineSessionJoinException when _platformSettings.EnableOfflineMode:
                ShowErrorDialog(Tr("ERROR"), Tr("UNEXPECTED_ERROR"), optionalButton2: (Tr("FALLBACK_TO_SINGLEPLAYER"), () =>
                {
                    OnCreateSingleplayerSessionRequested(onlineSessionJoinException.ScenarioScenePath, onlineSessionJoinException.SessionLanguage);
                }));
                break;
            default:
                ShowErrorDialog(Tr("ERROR"), Tr("UNEXPECTED_ERROR"));
                break;
        }
    }
    
    /// <summary>
    /// Unless an OK action is given, OK returns to the workspace selector when logged in and to the
    /// login screen otherwise. Optional buttons that are null are passed on as null.
    /// </summary>
    public void ShowErrorDialog(string title, string message, string okButtonLabel = "Ok", Action optionalOkAction = null, (string label, Action action)? optionalButton = null, (string label, Action action)? optionalButton2 = null)
    {
        _ui.PopulateErrorDialog(title, message, (okButtonLabel, optionalOkAction ?? (() =>
        {
            _ui.SetActiveScreen(_cloudAuthentication.IsLoggedIn ? UILobby.ScreenType.WorkspaceSelector : UILobby.ScreenType.Login);
        })), optionalButton, optionalButton2);
        _ui.SetActiveScreen(UILobby.ScreenType.ErrorDialog);
    }

    public void ShowLoadingScreen()
    {
        _ui.SetActiveScreen(UILobby.ScreenType.Loading);
    }

    /// <summary>
    /// The device login flow assigns the Administrator role outright, while the user-profile flow
    /// takes the role from the selected tenant. Failures throw DeviceProfileException or
    /// CloudException, which OnLogin catches and logs.
    /// </summary>
    private async Task UpdateLocalPlayerDetails(ICloudSettings cloudSettings)
    {
        if (cloudSettings.UseDeviceLoginFlow && _cloudClient.Device != null)
        {
            var deviceDetails = await _cloudClient.Device.GetCurrentDeviceDetails(_cancellation.Token);
            if (!deviceDetails.Succeeded || deviceDetails.Data == null)
            {
                throw new DeviceProfileException("Failed to get device details");
            }

            _localPlayerInfoService.SetDeviceDetails(deviceDetails.Data);
            _localPlayerInfoService.SetName(deviceDetails.Data.PlayerName);
            _localPlayerInfoService.SetId(deviceDetails.Data.Id);
            _localPlayerInfoService.SetUserRole(UserRole.Administrator);
        }
        else
        {
            var userProfile = await _cloudClient.UserProfile.GetUserProfile(_cancellation.Token);
            if (!userProfile.Succeeded || userProfile.Data == null)
            {
                throw new CloudException("Failed to get user profile");
            }

            _localPlayerInfoService.SetName(userProfile.Data.Name);
            _localPlayerInfoService.SetId(userProfile.Data.Id);
            if (_localPlayerSettings.HasKey(LocalPlayerSettingsKeys.SelectedTenantId))
            {
                var tenantId = _localPlayerSettings.GetString(LocalPlayerSettingsKeys.SelectedTenantId);
                if (userProfile.Data.TenantRoles.TryGetValue(tenantId, out var userRole))
                {
                    _localPlayerInfoService.SetUserRole(userRole);
                }
            }

            // Subscribed after every successful profile load; OnLogout and _ExitTree remove it.
            _localPlayerSettings.Subscribe<string>(LocalPlayerSettingsKeys.SelectedTenantId, OnSelectedTenantChanged);
        }
    }
}
