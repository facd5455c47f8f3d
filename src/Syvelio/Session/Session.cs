/*
 * Runs one multiplayer game session as a Godot MultiplayerSpawner. It sets up an offline,
 * listen-server, server-only or client peer, and gives this node's subtree its own multiplayer
 * API. Once a client connects, or right away for a host or single player, it sends an RPC to the
 * server. The server spawns the scenario scene once, through SpawnScenario as the spawn function,
 * and then asks the remote players spawner to add that player. Every session end shown here goes
 * through EndSession, which queues the node for freeing and reports a SessionEndedReason.
 * _ExitTree then closes the peer and removes every handler that _EnterTree subscribed.
 */
using Godot;
using Syvelio.App;
using Syvelio.Cloud;
using Syvelio.Cloud.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Multiplayer;
using Syvelio.Scenario;
using TordaTix;
using System;
using System.Text;
using Syvelio.Foundation.Debug;

namespace Syvelio.Session;

public partial class Session : MultiplayerSpawner
{
    public enum PeerType
    {
        ENet,
        WebSocket,
        WebSocketSecure
    }
    
    /// <summary>
    /// Set by the Init methods and sent to the server by BootstrapLocalPlayer. While it is null, no
    /// presence request is sent, as on a server-only process.
    /// </summary>
    private record PresenceRequestParams(
        string ScenarioScenePath,
        string RemotePlayerScenePath,
        string PlayerName,
        string CorrelationId);
    
    /// <summary>
    /// Server-side spawner that gets one array per presence request: sender peer id, player scene
    /// path, name, id and room name. Every call to the presence RPC asserts that it is not null.
    /// </summary>
    [Export] private RemotePlayersSpawner _remotePlayersSpawner;
    
    /// <summary>
    /// Becomes true after the server's first spawn. After that, later requests skip both the
    /// resource existence check and the scenario spawn.
    /// </summary>
    private bool _wasSceneLoadRequested;
    private PresenceRequestParams _onConnectedToServerParams;
    private IGameServerSdkService _gameServerSdk;
    private IAppLaunchContext _appLaunchContext;
    private IPlatformInfo _platformInfo;
    private ILocalPlayerInfoService _localPlayerInfoService;
    private IMicrophoneService _microphoneService;
    private IAppLoadingScreen _loadingScreen;
    private IAppEventService _appEventService;
    /// <summary>
    /// This cast relies on _EnterTree having installed the default interface at this node's path.
    /// </summary>
    private SceneMultiplayer SceneMultiplayer => (SceneMultiplayer) Multiplayer;

    /// <summary>
    /// Scene preloaded for the local game session.
    /// </summary>
    private ScenarioScene _preloadedScenario;

    /// <summary>
    /// Makes sure an exit runs once. The two exit-request handlers set it, and so does a failed
    /// compatibility check on a client.
    /// </summary>
    private bool _alreadyExiting;

    public override void _Ready()
    {
        // Repeats every 5 seconds. Because it is a child node, it is freed along with the session.
        var timer = new Timer { WaitTime = 5, Autostart = true, OneShot = false };
        timer.Timeout += PrintNetworkStatistics;

        AddChild(timer);
    }

    public override void _EnterTree()
    {
        // Gives this subtree a separate MultiplayerAPI rooted at this node, so RPCs and spawns
        // here stay within the session. It has to come first, because every later use of
        // Multiplayer refers to this new instance.
        GetTree().SetMultiplayer(MultiplayerApi.CreateDefaultInterface(), GetPath());
        
        _gameServerSdk = AppServiceLocator.Get<IGameServerSdkService>();
        _appLaunchContext = AppServiceLocator.Get<IAppLaunchContext>();
        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _microphoneService = AppServiceLocator.Get<IMicrophoneService>();
        _loadingScreen = AppServiceLocator.Get<IAppLoadingScreen>();
        
        _appEventService = AppServiceLocator.Get<IAppEventService>();

        // On the server, Spawn(path) calls this function. The spawner then sends the same path to
        // clients, which run it too. That is why clients preload the scene.
        SpawnFunction = Callable.From<string, Node>(SpawnScenario);

        Multiplayer.ConnectedToServer += OnConnectedToServer;
        Multiplayer.ServerDisconnected += OnServerDisconnected;
        Multiplayer.ConnectionFailed += OnFailedToConnect;
        SceneMultiplayer.AuthCallback = Callable.From<int, Variant, Error>(AuthCallback);
        SceneMultiplayer.PeerAuthenticating += OnPeerAuthenticating;
        SceneMultiplayer.PeerAuthenticationFailed += OnPeerAuthenticationFailed;
        // Peer join and leave reporting to the game server SDK only happens in that launch mode.
        // _ExitTree checks the same condition so it unsubscribes exactly what was subscribed here.
        if (_appLaunchContext.IsUsingGameServerSdk())
        {
            Multiplayer.PeerConnected += ServerOnPlayerAdded;
            Multiplayer.PeerDisconnected += ServerOnPlayerRemoved;
        }
        
        _appEventService.OnExitToLobbyRequested += HandleExitToLobbyRequested;
        _appEventService.OnChangeToRoomRequested += HandleChangeToRoomRequested;
        
        _appEventService.OnCrossRoomCompatibilityCheckFailed += OnCrossRoomCompatibilityFailed;
    }

    private void PrintNetworkStatistics()
    {
        // Logs only on the server, only with an ENet peer, and only when at least one peer is
        // connected. Each peer adds an entry like "0. Peer 5 | RTT: 40 ms | Loss: 0; ".
        if (!Multiplayer.IsServer())
            return;
        
        if (Multiplayer.MultiplayerPeer is ENetMultiplayerPeer enet && Multiplayer.GetPeers().Length > 0)
        {
            var stringBuilder = new StringBuilder();
            int listIndex = 0;
            foreach (var id in Multiplayer.GetPeers())
            {
                var peer = enet.GetPeer(id);
                var rtt = peer.GetStatistic(ENetPacketPeer.PeerStatistic.RoundTripTime);
                var packetLoss = peer.GetStatistic(ENetPacketPeer.PeerStatistic.PacketLoss);

                stringBuilder.Append($"{listIndex}. Peer {id} | RTT: {rtt} ms | Loss: {packetLoss}; ");
                listIndex++;
            }

            Log.Write(stringBuilder.ToString(), LogLevel.Info);
        }
    }

    private void OnCrossRoomCompatibilityFailed()
    {
        EndSession(new SessionEndedReason.Error.IncompatibleWithServer());
    }

    /// <summary>
    /// The outer try exists because this is async void, so an escaping exception would have no
    /// caller to catch it. If the fade throws, the session ends as Unknown instead of GoingToLobby.
    /// LeaveRoomServer is not awaited, so it runs while the fade plays and logs its own failures.
    /// </summary>
    private async void HandleExitToLobbyRequested()
    {
        try
        {
            if (_alreadyExiting)
                return;
            
            try
            {
                _alreadyExiting = true;
                LeaveRoomServer();
                await _loadingScreen.FadeToBlack();
            }
            catch (Exception e)
            {
                EndSession(new SessionEndedReason.Error.Unknown(e));
                return;
            }
                
            EndSession(new SessionEndedReason.Deliberately.GoingToLobby());
        }
        catch (Exception e)
        {
            Log.Write($"Unexpected error while leaving session to the lobby: {e}", LogLevel.Error);
        }
    }

    /// <summary>
    /// Works like the lobby exit, but it passes the target room name and spawn point group on
    /// through the ChangingToRoom reason.
    /// </summary>
    private async void HandleChangeToRoomRequested(string roomName, StringName desiredSpawnPointGroup)
    {
        try
        {
            if (_alreadyExiting)
                return;
            
            try
            {
                _alreadyExiting = true;
                LeaveRoomServer();
                await _loadingScreen.FadeToBlack();
            }
            catch (Exception e)
            {
                EndSession(new SessionEndedReason.Error.Unknown(e));
                return;
            }
            EndSession(new SessionEndedReason.Deliberately.ChangingToRoom(roomName, desiredSpawnPointGroup));
        }
        catch (Exception e)
        {
            Log.Write($"Unexpected error while leaving session to another room: {e}", LogLevel.Error);
        }
    }

    public override void _ExitTree()
    {
        if (Multiplayer.HasMultiplayerPeer())
        {
            Log.Write("Ended session. Closing connection...", LogLevel.Info);
            Multiplayer.MultiplayerPeer.Close();
        }

        // Clears the spawn function and the auth callback so the multiplayer API keeps no Callable
        // that points at this node once it is freed.
        SpawnFunction = new Callable();
        
        _onConnectedToServerParams = null;

        Multiplayer.ConnectedToServer -= OnConnectedToServer;
        Multiplayer.ServerDisconnected -= OnServerDisconnected;
        Multiplayer.ConnectionFailed -= OnFailedToConnect;
        SceneMultiplayer.AuthCallback = new Callable();
        SceneMultiplayer.PeerAuthenticating -= OnPeerAuthenticating;
        SceneMultiplayer.PeerAuthenticationFailed -= OnPeerAuthenticationFailed;
        if (_appLaunchContext.IsUsingGameServerSdk())
        {
            Multiplayer.PeerConnected -= ServerOnPlayerAdded;
            Multiplayer.PeerDisconnected -= ServerOnPlayerRemoved;
        }

        _appEventService.OnExitToLobbyRequested -= HandleExitToLobbyRequested;
        _appEventService.OnChangeToRoomRequested -= HandleChangeToRoomRequested;
        _appEventService.OnCrossRoomCompatibilityCheckFailed -= OnCrossRoomCompatibilityFailed;
        
        // A preloaded instance is still here only if SpawnScenario never used it. Since it was
        // never in the tree, freeing the session does not free it, so it is freed by hand.
        if (_preloadedScenario != null)
        {
            Log.Write(
                $"Manually freeing preloaded scenario scene which was never added to the tree: {_preloadedScenario.Name}",
                LogLevel.Debug);
            _preloadedScenario.Free();
        }
    }

    private void ServerOnPlayerAdded(long id)
    {
        int numberOfPlayers = Multiplayer.GetPeers().Length;
        Log.Write($"Game session - Peer {id} connected. Peer count: {numberOfPlayers}", LogLevel.Debug);
        
        // Configure timeout on the new peer
        if (Multiplayer.MultiplayerPeer is ENetMultiplayerPeer enet)
        {
            var peer = enet.GetPeer((int)id);
            if (peer != null)
            {
                // ENet timeout limit 32, with a minimum of 8000 ms and a maximum of 30000 ms
                // before the peer counts as disconnected.
                peer.SetTimeout(32, 8000, 30000); 
            }
        }
        
        // Converts the long signal id to int, both for the ENet lookup above and for the SDK.
        _gameServerSdk.OnPlayerAdded((int)id);
    }

    private void ServerOnPlayerRemoved(long id)
    {
        int numberOfPlayers = Multiplayer.GetPeers().Length;
        Log.Write($"Game session - Peer {id} disconnected. Peer count: {numberOfPlayers}", LogLevel.Debug);

        _gameServerSdk.OnPlayerRemoved((int)id);
    }

    private void OnPeerAuthenticating(long id)
    {
        CompatibilityCheckUtils.HandlePeerAuthenticating("game session", SceneMultiplayer, _platformInfo, id);
    }

    private void OnPeerAuthenticationFailed(long id)
    {
        // Only a client ends its session here. A server stays up when one peer fails to
        // authenticate.
        if (!Multiplayer.IsServer())
        {
            Multiplayer.MultiplayerPeer = null;
            EndSession(new SessionEndedReason.Error.FailedToConnectToServer());
        }
    }

    private Error AuthCallback(int id, Variant data)
    {
        // If the helper reports a failed check on a client, _alreadyExiting is set first so that
        // exit requests arriving later do nothing. The method returns Ok in every case.
        if (!CompatibilityCheckUtils.HandleAuthCallback("game session", SceneMultiplayer, _platformInfo, id, data))
        {
            if (!Multiplayer.IsServer())
            {
                _alreadyExiting = true;
                EndSession(new SessionEndedReason.Error.IncompatibleWithServer());
            }
        }

        return Error.Ok;
    }

    private void OnServerDisconnected()
    {
        // Drops the disconnected peer before ending the session.
        Multiplayer.MultiplayerPeer = null;
        EndSession(new SessionEndedReason.Error.DisconnectedUnexpectedly());
    }

    private void OnFailedToConnect()
    {
        Multiplayer.MultiplayerPeer = null;
        EndSession(new SessionEndedReason.Error.FailedToConnectToServer());
    }

    private void EndSession(SessionEndedReason reason)
    {
        // The order is: go to black, leave voice chat, queue the free (which takes effect at the
        // end of the frame), then tell listeners the reason while the node is still valid.
        _loadingScreen.SkipToBlackIfNeeded();
        
        Log.Write("Ending session for reason: " + reason.GetType().Name, LogLevel.Debug);
        _microphoneService.LeaveVoiceChat();
        QueueFree();
        
        _appEventService.SessionEnded(reason);
    }

    /// <summary>
    /// Instantiates the scenario scene for the session. This will then get replicated by the multiplayer spawner.
    /// </summary>
    private Node SpawnScenario(string scenarioScenePath)
    {
        // A client uses the instance it preloaded. The server or a host loads the scene from its
        // path, reusing the resource cache. Clearing the field means the instance is handed out
        // only once, and _ExitTree will not free a node that is now in the tree.
        Node scenarioScene = _preloadedScenario ?? ResourceLoader
            .Load<PackedScene>(scenarioScenePath, cacheMode: ResourceLoader.CacheMode.Reuse)
            .Instantiate();
        _preloadedScenario = null;
        
        return scenarioScene;
    }

    public void InitLocalSinglePlayer(string scenarioScenePath, string remotePlayerScenePath, string appRunId)
    {
        Log.Write("Running a local single player session", LogLevel.Info);
        
        // The offline peer makes this process act as its own server. The RpcId to the server in
        // BootstrapLocalPlayer, with CallLocal set, therefore runs locally.
        Multiplayer.MultiplayerPeer = new OfflineMultiplayerPeer();

        var playerName = _localPlayerInfoService.TryGetName(out var name)
            ? name
            : "Player";
        _onConnectedToServerParams = new PresenceRequestParams(
            ScenarioScenePath: scenarioScenePath,
            RemotePlayerScenePath: remotePlayerScenePath,
            PlayerName: playerName,
            CorrelationId: "singleplayer appRunId=" + appRunId);
        
        // Runs deferred rather than right away, and passes false so single player never joins
        // voice chat.
        CallDeferred(MethodName.BootstrapLocalPlayer, false);
    }

    public void InitListenServerHost(
        string scenarioScenePath,
        string remotePlayerScenePath,
        int port,
        string appRunId)
    {
        InitServer(port);
        // When CreateServer fails, InitServer only logs and leaves the peer unchanged. This type
        // check is how that failure is caught here.
        if (Multiplayer.MultiplayerPeer is not ENetMultiplayerPeer)
        {
            EndSession(new SessionEndedReason.Error.FailedToInitializeMultiplayer());
            return;
        }
        
        var playerName = _localPlayerInfoService.TryGetName(out var name)
            ? name
            : "Player";
        _onConnectedToServerParams = new PresenceRequestParams(
            ScenarioScenePath: scenarioScenePath,
            RemotePlayerScenePath: remotePlayerScenePath,
            PlayerName: playerName,
            CorrelationId: "host appRunId=" + appRunId);
        
        // The host is the server, so no ConnectedToServer signal arrives. It bootstraps itself
        // right away and joins voice chat.
        BootstrapLocalPlayer(true);
    }
    
    /// <summary>
    /// When server creation fails, it logs and returns without calling EndSession. It stores no
    /// presence params, so called alone it creates no local player.
    /// </summary>
    public void InitServer(int port)
    {
        Log.Write($"Creating multiplayer server peer on port {port}", LogLevel.Info);
        
        var enet = new ENetMultiplayerPeer();
        var error = enet.CreateServer(port);

        if (error != Error.Ok)
        {
            Log.Write($"Failed to create multiplayer server: {error}", LogLevel.Error);
            return;
        }
        
        Multiplayer.MultiplayerPeer = enet;
    }

    public void InitClient(
        string scenarioScenePath,
        string remotePlayerScenePath,
        string address,
        int port,
        string correlationId)
    {
        Log.Write("Preloading scenario scene: " + scenarioScenePath, LogLevel.Info);
        try
        {
            // Preloads before connecting, so the replicated spawn can use an instance that is
            // already built. A failed load or a failed cast to ScenarioScene is rethrown as
            // ScenarioPreloadException.
            _preloadedScenario = ResourceLoader.Load<PackedScene>(scenarioScenePath, cacheMode: ResourceLoader.CacheMode.Reuse).Instantiate<ScenarioScene>();
        }
        catch (Exception)
        {
            throw new ScenarioPreloadException(scenarioScenePath);
        }
        
        Log.Write($"Creating multiplayer client peer on ip {address}, port {port} and scenario {scenarioScenePath}", LogLevel.Info);

        var enet = new ENetMultiplayerPeer();
        var error = enet.CreateClient(address, port);

        if (error != Error.Ok)
        {
            Log.Write($"Failed to create multiplayer client: {error}", LogLevel.Error);
            // The preloaded instance stays in the field here, and _ExitTree frees it.
            EndSession(new SessionEndedReason.Error.FailedToInitializeMultiplayer());
            return;
        }
        
        Multiplayer.MultiplayerPeer = enet;
        
        var playerName = _localPlayerInfoService.TryGetName(out var name)
            ? name
            : "Player";
        // Kept until the ConnectedToServer signal, whose handler then bootstraps the local player.
        _onConnectedToServerParams = new PresenceRequestParams(
            ScenarioScenePath: scenarioScenePath,
            RemotePlayerScenePath: remotePlayerScenePath,
            PlayerName: playerName,
            CorrelationId: correlationId);
    }

    private void OnConnectedToServer()
    {
        BootstrapLocalPlayer(true);
    }

    private void BootstrapLocalPlayer(bool joinVoiceChat)
    {
        // With no stored id the player gets an empty string, and with no selected room the name
        // "Default".
        var id = _localPlayerInfoService.TryGetId(out var uuid) ? uuid : string.Empty;
        var selectedRoomName = _localPlayerInfoService.TryGetSelectedRoomName(out var roomName)
            ? roomName
            : "Default";
        
        if (_onConnectedToServerParams != null)
        {
            // Goes to the server peer. On a host or offline peer, CallLocal runs it in this
            // process. A null correlation id is sent as "None".
            RpcId(MultiplayerPeer.TargetPeerServer, MethodName.LoadScenarioIfNeededAndRequestPresence,
                _onConnectedToServerParams.ScenarioScenePath,
                _onConnectedToServerParams.RemotePlayerScenePath,
                _onConnectedToServerParams.PlayerName, id,
                selectedRoomName,
                _onConnectedToServerParams.CorrelationId ?? "None");
        }

        if (joinVoiceChat)
        {
            _microphoneService.JoinVoiceChat();
        }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void LoadScenarioIfNeededAndRequestPresence(
        string scenarioScenePath,
        string remotePlayerScenePath,
        string playerName,
        string id,
        string roomName,
        string correlationId)
    {
        AssertionExceptionCustom.AssertNotNull(this, _remotePlayersSpawner);
        Log.Write("Correlation ID: " + correlationId, LogLevel.Info);
        
        int sender = Multiplayer.GetRemoteSenderId();
        // Any peer may call this RPC, but only the server acts on it. Other receivers just log the
        // correlation id and return.
        if (!Multiplayer.IsServer())
        {
            return;
        }
        
        // Checks that the scene exists only before the first spawn. A missing path stops the
        // request and spawns no player.
        if (!_wasSceneLoadRequested && !ResourceLoader.Exists(scenarioScenePath, "PackedScene"))
        {
            Log.Write("Scenario scene not found: " + scenarioScenePath, LogLevel.Error);
            return;
        }
        
        SpawnScenarioIfNeeded(scenarioScenePath);
        
        // Each accepted request spawns one player node for the peer that sent it.
        _remotePlayersSpawner.Spawn(new Godot.Collections.Array
        {
            sender,
            remotePlayerScenePath,
            playerName,
            id,
            roomName
        });
    }

    /// <summary>
    /// Runs Spawn, and through it SpawnScenario, only once for the life of the session.
    /// </summary>
    private void SpawnScenarioIfNeeded(string scenarioScenePath)
    {
        if (!_wasSceneLoadRequested)
        {
            _wasSceneLoadRequested = true;
            Log.Write("Spawning scenario scene " + scenarioScenePath, LogLevel.Info);
            Spawn(scenarioScenePath);
        }
    }
    
    /// <summary>
    /// Static, and gets its services from the locator itself. Without a selected room id it sends
    /// no request. Any failure is logged by its message only.
    /// </summary>
    private static async void LeaveRoomServer()
    {
        try
        {
            var client = AppServiceLocator.Get<ICloudClient>();
            var localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();

            if (localPlayerInfoService.TryGetSelectedRoomId(out var selectedRoomId))
            {
                await client.RoomServers.Leave(new LeaveRoomServerRequest(selectedRoomId));
            }
        }
        catch (Exception e)
        {
            Log.Write(e.Message, LogLevel.Error);
        }
    }
}
