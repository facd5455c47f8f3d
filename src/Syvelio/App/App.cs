/*
 * Boots the application as either a headless game server or a client, and owns the single
 * lobby-or-session child node and the cross-room session node for the whole run. _EnterTree sets
 * up the service locator and logging, then _Ready resolves services and branches on headless mode.
 * The server path starts the game and cross-room listeners and a keep-alive timer. The client path
 * spawns the local player, then joins a session from launch arguments, starts a local session, or
 * shows the lobby. Joins and room changes follow one sequence: fade to black, free the lobby,
 * create the session node, initialize it for the session mode, wait for the scenario, attach or
 * reuse the cross-room session, then fade back in; a failure falls back to a lobby with an error
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using Godot.Collections;
using Syvelio.App.LoadingScreen;
using Syvelio.CrossRoom;
using Syvelio.ErrorReporting;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Lobby;
using Syvelio.LAN;
using Syvelio.Localization;
using Syvelio.Multiplayer;
using Syvelio.Player.Common;
using Syvelio.Player.VR.OpenXR;
using Syvelio.Scenario;
using Syvelio.Session;
using Syvelio.UI.Clipboard.Common;
using Syvelio.Utilities;
using TordaTix;

namespace Syvelio.App;

public partial class App : Node, IAppLoadingScreen
{
    /// <summary>
    /// Seconds between keep-alive checks on a hosted server; the timer repeats, so health and
    /// inactivity are checked every 10 seconds.
    /// </summary>
    private const double ServerKeepAliveTimerInterval = 10d;
    /// <summary>
    /// Seconds PostInitSession waits for the scenario-loaded event before it treats the join as
    /// failed.
    /// </summary>
    private const double ScenarioLoadTimeout = 60d;
    /// <summary>
    /// 300000 ms is five minutes with no peer on either the game or the cross-room session before a
    /// hosted server shuts itself down. Because the check runs on the keep-alive timer, the actual
    /// shutdown can come up to one timer interval later.
    /// </summary>
    private const ulong InactivityShutdownDelayMsec = 300000UL;

    /// <summary>
    /// Instantiated once per joined room on clients, and once for the server-side session in
    /// headless mode.
    /// </summary>
    [Export]
    private PackedScene _sessionScene = null!;

    /// <summary>
    /// Instantiated only when no valid cross-room session exists; later room changes reuse the
    /// existing node through ChangeRoom.
    /// </summary>
    [Export]
    private PackedScene _crossRoomSessionScene = null!;

    /// <summary>
    /// Spawns the lobby and receives the join and local-session methods as callbacks for the lobby
    /// to invoke.
    /// </summary>
    [Export]
    private LocalLobbyBootstrapper _localLobbyBootstrapper = null!;

    /// <summary>
    /// Spawns the local player on clients and supplies the remote player scene path passed to every
    /// session initialization.
    /// </summary>
    [Export]
    private LocalPlayerBootstrapper _localPlayerBootstrapper = null!;

    /// <summary>
    /// Target of every fade call; the IAppLoadingScreen members at the end of the class forward to
    /// it.
    /// </summary>
    [Export]
    private AppLoadingScreen _appLoadingScreen = null!;

    /// <summary>
    /// Each entry is handed to the clipboard service in _Ready.
    /// </summary>
    [Export]
    private ClipboardTabConfig[] _clipboardTabs = [];

    /// <summary>
    /// When true, an unexpected disconnect starts a rejoin at once instead of offering a rejoin
    /// dialog.
    /// </summary>
    [Export]
    private bool _autoRejoinWhenDisconnected;

    /// <summary>
    /// Read in _EnterTree, before _Ready, to build the scenario list given to the service locator;
    /// a null array counts as empty.
    /// </summary>
    [Export]
    private Godot.Collections.Array<ScenarioInfoAsset>? _joinableScenarios;

    /// <summary>
    /// These service fields are resolved from the service locator in _Ready, so they must not be
    /// used before it runs.
    /// </summary>
    private IPlatformInfo _platformInfo = null!;
    private IOpenXrInterfaceService _openXrInterfaceService = null!;
    private IGameServerSdkService _gameServerSdk = null!;
    /// <summary>
    /// Resolved earlier than the other services, in _EnterTree, because its event subscriptions are
    /// made there.
    /// </summary>
    private IAppEventService _appEventService = null!;
    private ISessionService _sessionService = null!;
    private IAppLaunchContext _appLaunchContext = null!;
    private ILocalPlayerInfoService _localPlayerInfoService = null!;
    private ILocalizationService _localizationService = null!;
    private IClipboardService _clipboardService = null!;

    /// <summary>
    /// Created only when the platform has a local player; it stays null on headless servers, so its
    /// removal in _ExitTree is conditional.
    /// </summary>
    private SyvelioEngineLogger? _engineLogger;

    /// <summary>
    /// This is either a lobby or a game session. We don't always have neither (during loading, for example).
    /// It's null when we transition between lobby and session, in order to give it time to unload.
    /// </summary>
    private Node? _lobbyOrSession;

    /// <summary>
    /// This node controls communication beetween players that are playing directly with your,
    /// and those playing on another "room" or "breakout room", sometimes in another server.
    /// </summary>
    private CrossRoomSession? _crossRoomSession;

    /// <summary>
    /// Cancelled in _ExitTree; its token goes to room lookups and hosted-room joins, and
    /// room-change code checks it after each await.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    /// <summary>
    /// Makes QuitHostedServer perform its shutdown once, even when both the keep-alive timer and
    /// the initialization error handler reach it.
    /// </summary>
    private bool _alreadyQuittingHostedServer;

    /// <summary>
    /// Engine ticks in milliseconds at the last keep-alive check that saw any peer. It starts at 0,
    /// so until the first peer connects, inactivity is counted from engine start: with no peers
    /// ever, the first check after tick 300000 quits.
    /// </summary>
    private ulong _lastTimeServerHadPlayers;

    /// <summary>
    /// A guid that gets generated every time the app is launched.<br />
    /// Note that it doesn't change when changing rooms inside a session, where the node may be destroyed and recreated
    /// multiple times.
    /// </summary>
    private readonly string _appRunId = Guid.NewGuid().ToString();

    /// <summary>
    /// Runs before _Ready. The service locator must be initialized first, because every
    /// AppServiceLocator.Get below and in later methods depends on it.
    /// </summary>
    public override void _EnterTree()
    {
        ServiceLocatorInitializer.Initialize(
            this,
            ComputeJoinableScenarioMetadata(),
            _appRunId
        );

        // Quit and LAN requests are routed to this node for the whole run; session-end handling is
        // subscribed later, on clients only.
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _appEventService.OnQuitAppRequested += QuitApp;
        _appEventService.OnHostAndJoinLanSessionRequested += HostAndJoinLanSession;
        _appEventService.OnJoinLanSessionRequested += JoinLanSession;
        // Messages logged with shouldDisplayPopup are shown in a dialog where one exists.
        Log.OnPopupRequested += ShowLogPopup;

        // initialize engine logger as early as possible, but error reporting service must be first
        bool hasLocalPlayer = AppServiceLocator.Get<IPlatformInfo>().HasLocalPlayer;
        
        // Headless servers skip the engine logger; clients forward engine log output to the error
        // reporting service.
        if (hasLocalPlayer)
        {
            _engineLogger = new SyvelioEngineLogger(AppServiceLocator.Get<IErrorReportingService>());
            // Registered with the engine here and removed again in _ExitTree.
            OS.AddLogger(_engineLogger);
        }
    }

    /// <summary>
    /// A host needs a player id and name before joining, so defaults are filled only where none are
    /// set yet. The address passed on is localhost, but JoinSession's LAN-host branch starts a
    /// listen server on the LAN game port and uses only the port.
    /// </summary>
    private void HostAndJoinLanSession(string sessionTitle, string scenarioPath)
    {
        Log.Write($"LAN session: Host and join LAN session: Scene: {scenarioPath}");

        if (!_localPlayerInfoService.TryGetId(out _))
            _localPlayerInfoService.SetId(Guid.NewGuid().ToString());

        if (!_localPlayerInfoService.TryGetName(out _))
            _localPlayerInfoService.SetName("Host");

        // The LanHost mode also makes InitCrossRoomSession host the cross-room side on the LAN
        // cross-room port.
        FadeOutAndJoinSession(scenarioPath, "localhost", LanHelper.GamePort, SessionMode.LanHost(sessionTitle));
    }

    /// <summary>
    /// Joins a LAN host by address: the game connects to the host's LAN game port and the
    /// cross-room session to its LAN cross-room port, in direct mode for the default room.
    /// </summary>
    private void JoinLanSession(string creatorIp, string scenarioPath)
    {
        Log.Write($"LAN session: Join LAN session: IP: {creatorIp} Scene: {scenarioPath}");

        var playerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();

        // Same defaulting as the host path, but with a generic player name.
        if (!playerInfoService.TryGetId(out _))
            playerInfoService.SetId(Guid.NewGuid().ToString());

        if (!playerInfoService.TryGetName(out _))
            _localPlayerInfoService.SetName("Player");

        ServerInfo server = new ServerInfo(creatorIp, LanHelper.CrossRoomPort);
        FadeOutAndJoinSession(scenarioPath, creatorIp, LanHelper.GamePort, SessionMode.Direct("Default", server));
    }

    /// <summary>
    /// Cancelling first stops pending async room requests before handlers are detached. Removing
    /// the session-end handler is harmless on servers, where it was never added.
    /// </summary>
    public override void _ExitTree()
    {
        AssertionExceptionCustom.AssertNotNull(this, _cancellationTokenSource);
        _cancellationTokenSource.Cancel();

        _appEventService.OnSessionEnded -= SessionEnded;
        Log.OnPopupRequested -= ShowLogPopup;
        if (_engineLogger != null)
            OS.RemoveLogger(_engineLogger);

        // Disposed only when the service is registered and implements IDisposable; otherwise
        // nothing happens.
        if (AppServiceLocator.IsServiceRegistered<IErrorReportingService>())
            (AppServiceLocator.Get<IErrorReportingService>() as IDisposable)?.Dispose();
    }

    /// <summary>
    /// Shows the logged message in a dialog titled with its level when a dialog manager instance
    /// exists; otherwise the popup request is dropped.
    /// </summary>
    private static void ShowLogPopup(string message, LogLevel level) =>
        DialogManagerSingleton.Instance?.ShowDialog(level.ToString(), message, null, null, true);

    /// <summary>
    /// Hosted-server shutdown: tells the game server SDK to shut down, then quits the app.
    /// </summary>
    private void QuitHostedServer()
    {
        if (_alreadyQuittingHostedServer)
            return;

        _alreadyQuittingHostedServer = true;

        Log.Write("Shutting down hosted server...");
        _gameServerSdk.Shutdown();

        QuitApp();
    }

    /// <summary>
    /// Used for user quit requests and as the last step of hosted-server shutdown.
    /// </summary>
    private void QuitApp() => GetTree().Quit();

    /// <summary>
    /// Editor-assigned scenes and nodes are asserted before use; the headless flag then decides
    /// whether this process becomes a server or a client.
    /// </summary>
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _sessionScene);
        AssertionExceptionCustom.AssertNotNull(this, _crossRoomSessionScene);
        AssertionExceptionCustom.AssertNotNull(this, _localLobbyBootstrapper);
        AssertionExceptionCustom.AssertNotNull(this, _localPlayerBootstrapper);
        AssertionExceptionCustom.AssertNotNull(this, _cancellationTokenSource);
        AssertionExceptionCustom.AssertNotNull(this, _appLoadingScreen);
        AssertionExceptionCustom.AssertNotNull(this, _clipboardTabs);

        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();
        _openXrInterfaceService = AppServiceLocator.Get<IOpenXrInterfaceService>();
        _gameServerSdk = AppServiceLocator.Get<IGameServerSdkService>();
        _sessionService = AppServiceLocator.Get<ISessionService>();
        _appLaunchContext = AppServiceLocator.Get<IAppLaunchContext>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _localizationService = AppServiceLocator.Get<ILocalizationService>();
        _clipboardService = AppServiceLocator.Get<IClipboardService>();

        // Registered before either bootstrap path, so the clipboard tabs exist before any lobby or
        // session is created.
        foreach (var t in _clipboardTabs)
            _clipboardService.AddTabConfig(t);

        Log.Write("Starting bootstrap...");
        if (_platformInfo.IsHeadless)
        {
            InitializeServer(_sessionScene);
        }
        else
        {
            InitializeClient(_localPlayerBootstrapper);
        }
    }

    /// <summary>
    /// Turns the exported scenario assets into ScenarioInfo records. Entries without a scene path
    /// or display name are skipped with a warning rather than failing startup, so three assets with
    /// one missing its display name yield two records.
    /// </summary>
    private List<ScenarioInfo> ComputeJoinableScenarioMetadata()
    {
        List<ScenarioInfo> result = [];

        var joinableScenarios = _joinableScenarios ?? [];
        foreach (var scenarioInfoAsset in joinableScenarios)
        {
            var scenePath = scenarioInfoAsset.ScenePath;
            if (scenePath == null)
            {
                Log.Write(
                    $"Missing {nameof(ScenarioInfoAsset.ScenePath)} in joinable scenario metadata {scenarioInfoAsset.ResourcePath}. Skipping it.",
                    LogLevel.Warning
                );
                continue;
            }

            var displayName = scenarioInfoAsset.DisplayName;
            if (displayName == null)
            {
                Log.Write(
                    $"Missing {nameof(ScenarioInfoAsset.DisplayName)} in joinable scenario metadata {scenarioInfoAsset.ResourcePath}. Skipping it.",
                    LogLevel.Warning
                );
                continue;
            }

            var languages = scenarioInfoAsset.Languages;
            result.Add(new(scenePath, displayName, languages));
        }

        return result;
    }

    /// <summary>
    /// Server bootstrap: the game session listens on the game port and the cross-room session on
    /// the cross-room port, both taken from launch arguments. Under the game server SDK, the SDK is
    /// started before and marked ready after both listeners exist, and the keep-alive timer then
    /// watches health and inactivity.
    /// </summary>
    private void InitializeServer(PackedScene sessionScene)
    {
        // Declared outside the try so the keep-alive closure captures the instance created below.
        Session.Session? session = null;

        try
        {
            Log.Write("Running in headless mode. Starting as server.");

            // Created and started for every server, but its Timeout handler is attached only under
            // the game server SDK.
            Godot.Timer keepAliveTimer =
                new()
                {
                    WaitTime = ServerKeepAliveTimerInterval,
                    OneShot = false,
                    Autostart = true
                };
            AddChild(keepAliveTimer);

            if (_appLaunchContext.IsUsingGameServerSdk())
                _gameServerSdk.Start();

            // Both ports are required; without them the server cannot listen, so initialization
            // stops here.
            if (
                !_appLaunchContext.GetServerPorts(out int gamePort, out int crossRoomPort)
            )
            {
                throw new InvalidOperationException(
                    "Running as server, but no --ports <game_port_number> <cross_room_port_number> or --hosted argument was provided."
                );
            }

            session = sessionScene.Instantiate<Session.Session>();
            AddChild(session);
            session.InitServer(gamePort);

            // Sets _crossRoomSession, which the MemberNotNull attribute lets the compiler treat as
            // non-null below.
            CreateAndAddCrossRoomSessionNode();
            _crossRoomSession.InitServer(crossRoomPort);

            if (_appLaunchContext.IsUsingGameServerSdk())
            {
                _gameServerSdk.Ready();

                keepAliveTimer.Timeout += () =>
                {
                    // An unhealthy game or cross-room session ends the hosted server at once,
                    // before any inactivity check.
                    if (!IsSessionHealthy(session) || !IsSessionHealthy(_crossRoomSession))
                    {
                        QuitHostedServer();
                        return;
                    }

                    // Any connected peer on either session resets the inactivity clock.
                    if (
                        session.Multiplayer.GetPeers().Length > 0
                        || _crossRoomSession.Multiplayer.GetPeers().Length > 0
                    )
                    {
                        _lastTimeServerHadPlayers = Time.GetTicksMsec();
                        return;
                    }

                    // Example: the last peer is seen at tick 400000; the check at tick 700010
                    // finds 300010 ms elapsed, which exceeds the delay, and quits.
                    if (
                        Time.GetTicksMsec() - _lastTimeServerHadPlayers
                        > InactivityShutdownDelayMsec
                    )
                    {
                        QuitHostedServer();
                    }
                };
            }
        }
        catch (Exception e) when (_appLaunchContext.IsUsingGameServerSdk())
        {
            // The catch filter handles errors here only under the game server SDK; otherwise they
            // propagate out of _Ready.
            Log.Write(
                $"Encountered error when initializing server. Shutting down... Error: {e}",
                LogLevel.Error
            );

            QuitHostedServer();
        }
    }

    /// <summary>
    /// True when the node is already freed, or when it has a multiplayer peer that is not
    /// disconnected. A freed node counts as healthy here, so the keep-alive check never
    /// quits because of it.
    /// </summary>
    private static bool IsSessionHealthy(Node session) =>
        !GodotObject.IsInstanceValid(session)
        || (session.Multiplayer.HasMultiplayerPeer()
        && session.Multiplayer.MultiplayerPeer.GetConnectionStatus()
        is not MultiplayerPeer.ConnectionStatus.Disconnected);

    /// <summary>
    /// Client bootstrap. Session-end handling is subscribed first, so it is in place before any
    /// join can finish. Launch arguments decide the first destination, checked in this order: a
    /// direct session join, a local session, or else the lobby.
    /// </summary>
    private void InitializeClient(LocalPlayerBootstrapper localPlayerBootstrapper)
    {
        Log.Write("Running in normal mode. Spawning local player.");

        _appEventService.OnSessionEnded += SessionEnded;

        // The microphone is initialized before the player spawns; a launch flag can force it off.
        var microphoneService = AppServiceLocator.Get<IMicrophoneService>();
        microphoneService.InitializeService();
        if (_appLaunchContext.IsMicrophoneForceDisabled())
            microphoneService.ToggleMicrophone(false);

        localPlayerBootstrapper.SpawnAndInitialize(_platformInfo, _openXrInterfaceService);

        // A direct join from launch arguments goes to the default room with the cross-room server
        // given on the command line.
        if (
            _appLaunchContext.ShouldImmediatelyJoinSession(
                out var scenarioName,
                out var server,
                out var crossRoomServer,
                out var playerIdFromCmdline,
                out var role
            )
        )
        {
            // we have the player ID from cmdline, just set it
            if (!_localPlayerInfoService.TryGetId(out _))
                _localPlayerInfoService.SetId(
                    string.IsNullOrEmpty(playerIdFromCmdline)
                        ? Guid.NewGuid().ToString()
                        : playerIdFromCmdline
                );

            // The command-line player id doubles as the display name; with no id, the id falls
            // back to a new GUID and the name to "Player", and only values not already set are
            // filled.
            if (!_localPlayerInfoService.TryGetName(out _))
                _localPlayerInfoService.SetName(
                    string.IsNullOrEmpty(playerIdFromCmdline) ? "Player" : playerIdFromCmdline
                );

            // The role is set unconditionally, unlike the id and name.
            _localPlayerInfoService.SetUserRole(role);
            FadeOutAndJoinSession(scenarioName, server.Address, server.Port, SessionMode.Direct("Default", crossRoomServer));
            return;
        }

        // A local session starts in the app's current language.
        if (_appLaunchContext.ShouldImmediatelyJoinLocalSession(out var scenarioPath))
        {
            FadeToBlackAndStartLocalSession(
                scenarioPath,
                _localizationService.GetAppLanguage()
            );
            return;
        }

        SpawnAndInitializeLobby();
    }

    /// <summary>
    /// Requires that no lobby or session exists; callers clear _lobbyOrSession first. The lobby
    /// receives both start methods as callbacks, so joins started from its UI go through the same
    /// fade and error handling as launch-time joins.
    /// </summary>
    private Lobby.Lobby SpawnAndInitializeLobby()
    {
        AssertionExceptionCustom.AssertNotNull(this, _localLobbyBootstrapper);
        AssertionExceptionCustom.AssertNotNull(this, _appLoadingScreen);

        if (_lobbyOrSession != null)
        {
            throw new InvalidOperationException(
                "Tried to spawn lobby, but there is already either a lobby or a session"
            );
        }

        var lobby = _localLobbyBootstrapper.SpawnAndInitialize(
            _platformInfo,
            FadeOutAndJoinSession,
            FadeToBlackAndStartLocalSession
        );
        _lobbyOrSession = lobby;

        return lobby;
    }

    /// <summary>
    /// Handler for session end, subscribed on clients only. It is async void, so any failure is
    /// caught and logged here rather than thrown.
    /// </summary>
    private async void SessionEnded(SessionEndedReason reason)
    {
        try
        {
            // The session may have switched the locale to its own language; restoring the app
            // language first means the lobby and dialogs use it.
            ApplyAppLanguage();
            // Clears the reference so CreateSessionNode and SpawnAndInitializeLobby accept a new
            // child.
            _lobbyOrSession = null;

            // Room changes return before the session info is cleared, because ChangeToRoom first
            // reads the current session mode from that info; it also does its own fade handling.
            if (reason is SessionEndedReason.Deliberately.ChangingToRoom changingToRoom)
            {
                ChangeToRoom(changingToRoom.RoomName, changingToRoom.DesiredSpawnPointGroup);
                return;
            }

            // Every other reason returns to the lobby; reasons that are not errors show no dialog.
            var lobby = SpawnAndInitializeLobby();
            if (reason is SessionEndedReason.Error error)
            {
                if (error is SessionEndedReason.Error.Unknown unknown)
                {
                    Log.Write(
                        $"Session ended due to an unknown error: {unknown.Exception}",
                        LogLevel.Error
                    );
                }

                // Title and message are built through this node, so translation uses the locale
                // restored above.
                var (title, message) = error.ToErrorTitleAndMessage(this);

                if (reason is SessionEndedReason.Error.DisconnectedUnexpectedly)
                {
                    if (_autoRejoinWhenDisconnected)
                    {
                        lobby.ShowLoadingScreen();
                        // TryRejoin reads the last joined room id synchronously, before its first
                        // await, so that lookup happens before the session info is cleared below.
                        TryRejoin(lobby);
                    }
                    else
                    {
                        ShowRejoinDialog(lobby, title, message);
                    }
                }
                else
                {
                    lobby.ShowErrorDialog(title, message, "Ok", null, null, null);
                }
            }

            _localPlayerInfoService.ClearLocalPlayerSessionInfo();
            // Fades back in for every path that reaches the lobby here.
            await FinishFade();
        }
        catch (Exception e)
        {
            Log.Write(
                $"Unrecoverable error when ending session: {e}",
                LogLevel.Error
            );
        }
    }

    /// <summary>
    /// Offers back-to-lobby and rejoin buttons; choosing rejoin calls TryRejoin with the same
    /// lobby.
    /// </summary>
    private void ShowRejoinDialog(Lobby.Lobby lobby, string title, string message) =>
        lobby.ShowErrorDialog(
            title,
            message,
            Tr("LABEL_BACKTOLOBBY"),
            null,
            (Tr("LABEL_REJOIN"), () => TryRejoin(lobby)),
            null
        );

    /// <summary>
    /// Prefers the last joined online room: it looks up the room and its container, then asks the
    /// lobby to join using the container's language tag, or "en" when the tag is absent. Without
    /// such a room it falls back to the direct join from launch arguments; with neither, nothing
    /// happens. Any failure shows a rejoin error dialog on the lobby.
    /// </summary>
    private async void TryRejoin(Lobby.Lobby lobby)
    {
        try
        {
            if (
                AppServiceLocator.Get<ILocalPlayerInfoService>().TryGetLastJoinedRoomId(
                    out var roomId
                )
            )
            {
                var sessionService = AppServiceLocator.Get<ISessionService>();
                var room = await sessionService.GetRoomInstanceById(
                    roomId,
                    _cancellationTokenSource.Token
                );

                var roomContainer = await sessionService.GetRoomContainerById(
                    room.RoomContainerId
                );
                var language = roomContainer.Tags.GetValueOrDefault(
                    "language",
                    "en"
                );

                lobby.OnJoinSessionRequested(
                    room.RoomContainerId,
                    room.Id,
                    language,
                    roomContainer.RoomName,
                    roomContainer.RoomPin
                );
            }
            else if (
                _appLaunchContext.ShouldImmediatelyJoinSession(
                    out var scenarioName,
                    out var server,
                    out var crossRoomServer,
                    out var playerIdFromCmdline,
                    out var role
                )
            )
            {
                // Rejoins the default room on the server given in the launch arguments.
                FadeOutAndJoinSession(
                    scenarioName,
                    server.Address,
                    server.Port,
                    new SessionModeDirect("Default", crossRoomServer, null)
                );
            }
        }
        catch (Exception e)
        {
            Log.Write($"Failed to rejoin: {e}", LogLevel.Error);

            lobby.ShowErrorDialog(
                Tr("ERROR_REJOIN"),
                Tr("ERROR_REJOIN_TRY_AGAIN"),
                "Ok",
                null,
                null,
                null
            );
        }
    }

    /// <summary>
    /// Entry point for the lobby, launch and LAN paths. It is async void, so all errors are handled
    /// inside: a failed join falls back to the lobby with an error, and the fade back in runs in
    /// every case.
    /// </summary>
    private async void FadeOutAndJoinSession(
        string scenarioPath,
        string ip,
        int port,
        SessionModeWithCrossRoomFeatures sessionMode
    )
    {
        try
        {
            await FadeToBlack();

            await JoinSession(scenarioPath, ip, port, sessionMode);
        }
        catch (Exception e)
        {
            HandleJoinError(e);
        }
        finally
        {
            await FinishFade();
        }
    }

    /// <summary>
    /// Replaces the lobby with a session node for the given mode. Order matters: the lobby is freed
    /// and _lobbyOrSession cleared before CreateSessionNode, which throws when either is still set,
    /// and the session language is applied before the new scene loads.
    /// </summary>
    private async Task JoinSession(
        string scenarioPath,
        string ip,
        int port,
        SessionModeWithCrossRoomFeatures sessionMode
    )
    {
        AssertionExceptionCustom.AssertNotNull(
            this,
            _localPlayerBootstrapper
        );

        if (_lobbyOrSession is Lobby.Lobby)
        {
            _lobbyOrSession.QueueFree();
            _lobbyOrSession = null;
        }

        ApplySessionLanguage(sessionMode);

        // yield so the UI updates and the lobby is freed
        await Task.Yield();
        // The out function reports whether the scenario-loaded event has fired since this call.
        CreateSessionNode(
            _appEventService,
            scenarioPath,
            sessionMode,
            out var session,
            out var sessionIsCreated
        );

        // LAN hosts start a listen server on the port; every other mode connects as a client to
        // the given address and port.
        if (sessionMode is SessionModeLanHost)
        {
            session.InitListenServerHost(
                scenarioPath,
                _localPlayerBootstrapper.GetRemotePlayerScenePath(_platformInfo),
                port,
                _appRunId
            );
        }
        else
        {
            // Label sent with the connection. For example, an online room titled Lab with
            // container 42 and room 7 gives "Lab, rc=42, ri=7, appRunId=" followed by the run id.
            var requestId = sessionMode is SessionModeOnline online
                ? $"{online.RoomTitle}, rc={online.RoomContainerId}, ri={online.RoomId}, appRunId={_appRunId}"
                : sessionMode is SessionModeDirect
                    ? $"direct appRunId{_appRunId}"
                    : $"other appRunId{_appRunId}";

            session.InitClient(
                scenarioPath,
                _localPlayerBootstrapper.GetRemotePlayerScenePath(_platformInfo),
                ip,
                port,
                requestId
            );
        }

        // The try covers only the wait and the cross-room setup, not the session initialization
        // calls above.
        try
        {
            // A false result means the session already ended while loading, so cross-room setup is
            // skipped.
            if (await PostInitSession(sessionMode, sessionIsCreated))
            {
                // A cross-room session that survived an earlier room change is reused and moved to
                // the new room; otherwise a new one is created and connected.
                if (GodotObject.IsInstanceValid(_crossRoomSession))
                {
                    _crossRoomSession.ChangeRoom(sessionMode.RoomName);
                }
                else
                {
                    CreateAndAddCrossRoomSessionNode();
                    await InitCrossRoomSession(sessionMode, _crossRoomSession);
                }
            }
        }
        catch (Exception e) when (sessionMode is SessionModeOnline online)
        {
            // Online failures are wrapped with the scenario path and language; other modes rethrow
            // unchanged.
            throw new OnlineSessionJoinException(scenarioPath, online.Language, e);
        }
    }

    /// <summary>
    /// Only modes that carry a language change the locale; others keep the current one.
    /// </summary>
    private static void ApplySessionLanguage(SessionModeWithCrossRoomFeatures sessionMode)
    {
        if (sessionMode is ISessionModeWithLanguage sessionModeWithLanguage)
            TranslationServer.SetLocale(sessionModeWithLanguage.Language);
    }

    private void ApplyAppLanguage() => TranslationServer.SetLocale(_localizationService.GetAppLanguage());

    /// <summary>
    /// Instantiates the cross-room scene and adds it with a readable name; callers rely on the
    /// attribute to use _crossRoomSession afterward without a null check.
    /// </summary>
    [MemberNotNull(nameof(_crossRoomSession))]
    private void CreateAndAddCrossRoomSessionNode()
    {
        _crossRoomSession = _crossRoomSessionScene.Instantiate<CrossRoomSession>();
        AddChild(_crossRoomSession, true);
    }

    /// <summary>
    /// Connects the cross-room session by session mode. Online mode asks the session service for
    /// the hosted cross-room server and needs both an IP and a cross-room port; direct mode uses
    /// the given server; LAN hosting listens on the LAN cross-room port; offline runs locally. An
    /// online mode without a cross-room id, a direct mode without a server, or any other mode
    /// throws.
    /// </summary>
    private async Task InitCrossRoomSession(
        SessionModeWithCrossRoomFeatures sessionMode,
        CrossRoomSession crossRoomSession
    )
    {
        AssertionExceptionCustom.AssertNotNull(this, _cancellationTokenSource);

        switch (sessionMode)
        {
            case SessionModeOnline { CrossRoomId: { } roomId }:
                var response = await _sessionService.JoinHostedRoomServer(roomId, _cancellationTokenSource.Token);

                // A null or empty IP is rejected before the port is read.
                if (string.IsNullOrEmpty(response.Ip))
                    throw new Exception("Failed to join cross-room server. Missing IP address");

                if (response.GetCrossRoomPort() is { } port)
                    crossRoomSession.InitClient(response.Ip, port);
                else
                    throw new Exception("Failed to join cross-room server. Missing port");
                break;

            case SessionModeDirect { CrossRoomServer: { } direct }:
                crossRoomSession.InitClient(direct.Address, direct.Port);
                break;

            case SessionModeLanHost:
                crossRoomSession.InitListenServerHost(LanHelper.CrossRoomPort);
                break;

            case SessionModeOffline:
                crossRoomSession.InitLocalSinglePlayer();
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(sessionMode), "Don't know how to join a cross-room server for session mode: " + sessionMode.GetType().Name);
        }
    }

    /// <summary>
    /// Offline counterpart of FadeOutAndJoinSession, always starting in the default room of the
    /// given scene.
    /// </summary>
    private async void FadeToBlackAndStartLocalSession(
        string scenarioScenePath,
        string language
    )
    {
        try
        {
            AssertionExceptionCustom.AssertNotNull(this, _appLoadingScreen);

            await FadeToBlack();

            // The scene path is also stored as the mode's default scene, so later breakout room
            // changes can find the scenario's room list.
            await StartLocalSession(
                scenarioScenePath,
                new SessionModeOffline("Default", null, scenarioScenePath, language)
            );
        }
        catch (Exception e)
        {
            HandleJoinError(e);
        }
        finally
        {
            await FinishFade();
        }
    }

    /// <summary>
    /// Same sequence as JoinSession for a single-player session: ensure an id and name, free the
    /// lobby, apply the language, create and initialize the session, wait for the scenario, then
    /// reuse or create the cross-room session. Unlike JoinSession, errors are not wrapped.
    /// </summary>
    private async Task StartLocalSession(
        string scenarioScenePath,
        SessionModeOffline sessionMode
    )
    {
        AssertionExceptionCustom.AssertNotNull(this, _localPlayerBootstrapper);

        if (!_localPlayerInfoService.TryGetId(out _))
            _localPlayerInfoService.SetId(Guid.NewGuid().ToString());

        if (!_localPlayerInfoService.TryGetName(out _))
            _localPlayerInfoService.SetName("Player");

        if (_lobbyOrSession is Lobby.Lobby)
        {
            _lobbyOrSession.QueueFree();
            _lobbyOrSession = null;
        }

        ApplySessionLanguage(sessionMode);

        // yield so the UI updates and the lobby is freed
        await Task.Yield();

        CreateSessionNode(
            _appEventService,
            scenarioScenePath,
            sessionMode,
            out var session,
            out var sessionIsCreated
        );

        session.InitLocalSinglePlayer(
            scenarioScenePath,
            _localPlayerBootstrapper.GetRemotePlayerScenePath(_platformInfo),
            _appRunId
        );

        if (await PostInitSession(sessionMode, sessionIsCreated))
        {
            if (GodotObject.IsInstanceValid(_crossRoomSession))
            {
                _crossRoomSession.ChangeRoom(sessionMode.RoomName);
            }
            else
            {
                CreateAndAddCrossRoomSessionNode();
                await InitCrossRoomSession(sessionMode, _crossRoomSession);
            }
        }
    }

    /// <summary>
    /// Recovery after a failed join or room change. The app language is restored first, then an
    /// existing lobby is reused; otherwise any session left behind is freed together with the local
    /// session info, and a new lobby is spawned to show the error.
    /// </summary>
    private void HandleJoinError(Exception e)
    {
        ApplyAppLanguage();

        if (_lobbyOrSession is not Lobby.Lobby lobby)
        {
            if (_lobbyOrSession != null)
            {
                _lobbyOrSession.QueueFree();
                _lobbyOrSession = null;

                _localPlayerInfoService.ClearLocalPlayerSessionInfo();
            }

            lobby = SpawnAndInitializeLobby();
        }

        lobby.LogExceptionAndShowErrorDialog(e);
    }

    /// <summary>
    /// Rejects the call while a lobby or session is still present. The loaded-flag handler is
    /// subscribed before the session is instantiated, so a load event raised during setup is not
    /// missed, and it unsubscribes itself on the first event.
    /// </summary>
    private void CreateSessionNode(
        IAppEventService appEventService,
        string scenarioPath,
        SessionMode sessionMode,
        out Session.Session session,
        out Func<bool> isScenarioLoaded
    )
    {
        AssertionExceptionCustom.AssertNotNull(this, _sessionScene);

        if (_lobbyOrSession != null)
        {
            throw new InvalidOperationException(
                "Tried to create a session, but there was already a lobby or a session"
            );
        }

        bool scenarioIsLoaded = false;
        void OnScenarioLoaded()
        {
            scenarioIsLoaded = true;
            appEventService.OnScenarioLoaded -= OnScenarioLoaded;
        }

        appEventService.OnScenarioLoaded += OnScenarioLoaded;
        isScenarioLoaded = () => scenarioIsLoaded;

        session = _sessionScene.Instantiate<Session.Session>();
        // Recorded before AddChild, so _lobbyOrSession already refers to the session when it
        // enters the tree.
        _lobbyOrSession = session;
        AddChild(session);

        // Only LAN hosts announce themselves.
        if (sessionMode is not SessionModeLanHost lanHost) 
            return;

        // Added as a child of the session, so the announcer is freed together with it.
        LanAnnouncer lanAnnouncer = new()
        {
            Name = nameof(LanAnnouncer)
        };
        lanAnnouncer.Initialize(lanHost.SessionTitle, scenarioPath);
        session.AddChild(lanAnnouncer);
    }

    /// <summary>
    /// Waits for the scenario to load, at most ScenarioLoadTimeout seconds. A session end during
    /// the wait cancels it and yields false; if the wait ends with neither a session end nor a
    /// loaded scenario, it throws. After loading, materials are prewarmed, and the result is false
    /// if the session ended during the prewarm.
    /// </summary>
    private async Task<bool> PostInitSession(
        SessionMode sessionMode,
        Func<bool> isScenarioLoaded
    )
    {
        AssertionExceptionCustom.AssertNotNull(this, _appLoadingScreen);

        AppServiceLocator.Get<ILocalPlayerInfoService>().NotifyLocalPlayerJoinSession(sessionMode);

        CancellationTokenSource cancellation = new();
        SessionEndedReason? sessionEndedReason = null;
        void OnSessionEnded(SessionEndedReason reason)
        {
            sessionEndedReason = reason;
            cancellation.Cancel();
        }

        // Detached in the finally block on every exit, including exceptions.
        _appEventService.OnSessionEnded += OnSessionEnded;

        // One token carries both the session-end signal and the timeout.
        cancellation.CancelAfter(TimeSpan.FromSeconds(ScenarioLoadTimeout));
        try
        {
            await AsyncUtils.WaitUntil(this, isScenarioLoaded, cancellation.Token);

            if (sessionEndedReason != null)
                return false;

            if (!isScenarioLoaded())
                throw new Exception("Failed to load the scenario within the timeout period");

            await _appLoadingScreen.PrewarmMaterials();

            return sessionEndedReason == null;
        }
        finally
        {
            _appEventService.OnSessionEnded -= OnSessionEnded;
        }
    }

    /// <summary>
    /// Called after a session ends with a room-change reason. The current mode is read before the
    /// session info is cleared, then the matching variant resolves the scene and server for the
    /// target room. Errors fall back to the lobby, and the fade back in always runs.
    /// </summary>
    private async void ChangeToRoom(string roomName, StringName desiredSpawnPointGroup)
    {
        try
        {
            var sessionMode = _localPlayerInfoService.GetSessionMode();
            _localPlayerInfoService.ClearLocalPlayerSessionInfo();

            switch (sessionMode)
            {
                case SessionModeDirect:
                {
                    // Direct mode takes the default scene and servers from launch arguments;
                    // without them the target room cannot be resolved.
                    if (
                        !_appLaunchContext.ShouldImmediatelyJoinSession(
                            out var defaultSceneUid,
                            out var defaultGameServer,
                            out var crossRoomServer,
                            out var playerId,
                            out var role
                        )
                    )
                    {
                        throw new InvalidOperationException(
                            "Tried to change room while in direct-join session mode. Expected to find direct --join parameters in launch context, but found none."
                        );
                    }

                    await ChangeToRoomDirect(
                        roomName,
                        desiredSpawnPointGroup,
                        defaultSceneUid,
                        defaultGameServer,
                        crossRoomServer
                    );

                    break;
                }
                case SessionModeOnline online:
                {
                    await ChangeToRoomOnline(
                        roomName,
                        desiredSpawnPointGroup,
                        online.RoomContainerId,
                        online.Language,
                        online.RoomTitle,
                        online.JoinCode
                    );

                    break;
                }
                case SessionModeOffline offline:
                {
                    await ChangeToRoomOffline(
                        roomName,
                        desiredSpawnPointGroup,
                        offline.DefaultScenePath,
                        offline.Language
                    );

                    break;
                }
                default:
                    // Any mode not matched above cannot change rooms, and the exception is handled
                    // by HandleJoinError.
                    throw new InvalidOperationException(
                        $"Changing to another room is not yet supported for {sessionMode}"
                    );
            }
        }
        catch (Exception e)
        {
            HandleJoinError(e);
        }
        finally
        {
            await FinishFade();
        }
    }

    /// <summary>
    /// Resolves the target room within the current room container. The container must have a
    /// default room, whose id is kept in the new mode for cross-room features, and a room with the
    /// requested name; the first match of each is used.
    /// </summary>
    private async Task ChangeToRoomOnline(
        string roomName,
        StringName desiredSpawnPointGroup,
        string roomContainerId,
        string language,
        string roomTitle,
        string joinCode
    )
    {
        var rooms = await _sessionService.GetRoomInstancesInSession(
            roomContainerId,
            _cancellationTokenSource.Token
        );

        // The token is cancelled only when this node leaves the tree, so the room change is
        // abandoned quietly instead of joining.
        if (_cancellationTokenSource.IsCancellationRequested)
            return;

        var defaultRoomInstance = rooms.FirstOrDefault(instance => instance.IsDefault);
        if (defaultRoomInstance == null)
        {
            throw new InvalidOperationException(
                $"Tried to change to a room in the room container {roomContainerId}, but it has no default room. This is needed for cross-room features to work."
            );
        }

        var roomInstance = rooms.FirstOrDefault(instance => instance.RoomName == roomName);
        if (roomInstance == null)
        {
            throw new InvalidOperationException(
                $"Tried to change to room {roomName}, but no room container in the session has a matching name."
            );
        }

        var joinResponse = await _sessionService.JoinHostedRoomServer(
            roomInstance.Id,
            _cancellationTokenSource.Token
        );

        if (_cancellationTokenSource.IsCancellationRequested)
            return;

        var scenario = await _sessionService.GetScenario(roomInstance);

        if (_cancellationTokenSource.IsCancellationRequested)
            return;

        // The hosted server must report both an IP and a game port before joining.
        if (joinResponse.Ip == null)
            throw new Exception("The requested multiplayer server has no IP");

        string ip = joinResponse.Ip;
        int port = joinResponse.GetGamePort() ?? throw new Exception("The requested multiplayer server exposes no game port");
        SessionModeOnline sessionMode = SessionMode.Online(
            roomContainerId,
            defaultRoomInstance.Id,
            roomInstance.Id,
            roomInstance.RoomName,
            language,
            roomTitle,
            joinCode,
            desiredSpawnPointGroup,
            scenario
        );

        // Loads the target room's own scene rather than the default scenario's.
        await JoinSession(roomInstance.SceneUid, ip, port, sessionMode);
    }

    /// <summary>
    /// The room named Default uses the launch-argument scene and server. Any other room needs both
    /// a scene declared as a breakout room in the default scenario and a server for the same name
    /// from the command line. For example, "Lab" listed in both loads the scenario's Lab scene on
    /// the command-line Lab server; missing from either throws.
    /// </summary>
    private async Task ChangeToRoomDirect(
        string roomName,
        StringName desiredSpawnPointGroup,
        string defaultSceneUid,
        ServerInfo defaultGameServer,
        ServerInfo? crossRoomServer
    )
    {
        string sceneUidToLoad;
        ServerInfo serverToJoin;

        if (roomName == "Default")
        {
            sceneUidToLoad = defaultSceneUid;
            serverToJoin = defaultGameServer;
        }
        else
        {
            var breakoutRooms = ScenarioScene.PeekBreakoutRooms(
                // We use CacheMode.Reuse so we share the instance of the default ScenarioScene
                // with the one that is loaded by the scenario.
                // So when we call SetScene() on its BreakoutRoomPlaceholder child,
                // it doesn't change any other instance of ScenarioScene.
                ResourceLoader.Load<PackedScene>(
                    defaultSceneUid,
                    null,
                    ResourceLoader.CacheMode.Reuse
                )
            );

            var commandLineBreakoutRooms = _appLaunchContext.GetBreakoutRooms();

            if (
                breakoutRooms is not { Count: > 0 }
                || !breakoutRooms.TryGetValue(roomName, out var sceneUidFromScenario)
            )
            {
                throw new InvalidOperationException(
                    $"Tried to go to a breakout room '{roomName}', but its scene was not declared in the default ScenarioScene"
                );
            }

            // In direct mode a scene alone is not enough; the breakout room also needs its own
            // server address.
            if (!commandLineBreakoutRooms.TryGetValue(roomName, out var server))
            {
                throw new InvalidOperationException(
                    $"Tried to go to a breakout room '{roomName}', but its server was not declared in the command line arguments"
                );
            }

            sceneUidToLoad = sceneUidFromScenario;
            serverToJoin = server;
        }

        await JoinSession(
            sceneUidToLoad,
            serverToJoin.Address,
            serverToJoin.Port,
            SessionMode.Direct(roomName, crossRoomServer, desiredSpawnPointGroup)
        );
    }

    /// <summary>
    /// Offline version of the direct lookup: Default loads the default scene, and any other name
    /// must be a breakout room declared in the default scenario. The new mode keeps the default
    /// scene path and language, so further room changes resolve the same way.
    /// </summary>
    private async Task ChangeToRoomOffline(
        string roomName,
        StringName desiredSpawnPointGroup,
        string defaultSceneUid,
        string language
    )
    {
        string sceneUidToLoad;

        if (roomName == "Default")
        {
            sceneUidToLoad = defaultSceneUid;
        }
        else
        {
            var breakoutRooms = ScenarioScene.PeekBreakoutRooms(
                // We use CacheMode.Reuse so we share the instance of the default ScenarioScene
                // with the one that is loaded by the scenario.
                // So when we call SetScene() on its BreakoutRoomPlaceholder child,
                // it doesn't change any other instance of ScenarioScene.
                ResourceLoader.Load<PackedScene>(
                    defaultSceneUid,
                    null,
                    ResourceLoader.CacheMode.Reuse
                )
            );

            if (
                breakoutRooms is not { Count: > 0 }
                || !breakoutRooms.TryGetValue(roomName, out var sceneUidFromScenario)
            )
            {
                throw new InvalidOperationException(
                    $"Tried to go to a breakout room '{roomName}', but its scene was not declared in the default ScenarioScene"
                );
            }

            sceneUidToLoad = sceneUidFromScenario;
        }

        await StartLocalSession(
            sceneUidToLoad,
            new SessionModeOffline(
                roomName,
                desiredSpawnPointGroup,
                defaultSceneUid,
                language
            )
        );
    }

    #region Loading Screen

    /// <summary>
    /// Fades the loading screen toward targetAlpha, fully opaque by default; join paths await it
    /// before removing the lobby.
    /// </summary>
    public async Task FadeToBlack(float targetAlpha = 1f, float fadeSpeed = IAppLoadingScreen.DefaultFadeSpeed) =>
        await _appLoadingScreen.StartFade(targetAlpha, fadeSpeed, true);

    /// <summary>
    /// Fades back from startAlpha; called from finally blocks so a failed join does not leave the
    /// screen black.
    /// </summary>
    public async Task FinishFade(float startAlpha = 1f, float fadeSpeed = IAppLoadingScreen.DefaultFadeSpeed) =>
        await _appLoadingScreen.FinishFade(startAlpha, fadeSpeed);

    public void SkipToBlackIfNeeded() =>
        _appLoadingScreen.SkipToBlackIfNeeded();

    /// <summary>
    /// Exposes the loading screen's current fade state through the interface.
    /// </summary>
    public AppLoadingScreen.FadeState FadeState => _appLoadingScreen.State;

    #endregion
}
