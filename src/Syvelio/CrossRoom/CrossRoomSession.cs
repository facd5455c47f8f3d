/*
 * Runs a Godot node that owns its own multiplayer API branch for cross-room presence, kept apart
 * from whatever peer the rest of the scene uses. After it enters the tree, exactly one of
 * InitServer, InitListenServerHost, InitLocalSinglePlayer or InitClient picks the peer. Clients
 * that fail to connect or lose the server retry with a growing delay. When a client connects, or a
 * host or offline session starts, the session registers with the cross-room features service and
 * asks its spawner child to announce the local player in a room. Peers authenticate through the
 * compatibility-check helpers, and SDK-hosted servers report joins and leaves to the game server
 * SDK.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Multiplayer;
using Syvelio.Session;
using Syvelio.Synchronisation;
using Syvelio.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Syvelio.CrossRoom {
    public partial class CrossRoomSession : Node, ICrossRoomSession, ISynchronizable {
        /// <summary>
        /// The cast holds because _EnterTree installs the default interface, which Godot creates as
        /// a SceneMultiplayer.
        /// </summary>
        public SceneMultiplayer SceneMultiplayer { get => (SceneMultiplayer)Multiplayer; }

        /// <summary>
        /// Each retry multiplies the delay by this factor, so the waits run 1, 1.5, 2.25, 3.375
        /// seconds and so on until a connect resets it.
        /// </summary>
        private const float _reconnectBackoffDelayFactor = 1.5f;
        private const float _initialReconnectBackoffDelay = 1.0f;
        
        /// <summary>
        /// Cancelled in _ExitTree so that a reconnect still waiting on its timer returns instead of
        /// reconnecting a node that is leaving the tree.
        /// </summary>
        private readonly CancellationTokenSource _reconnectLoopCancellation = new CancellationTokenSource();
        /// <summary>
        /// Only InitClient sets this. While it is null, reconnect attempts do nothing, so server,
        /// listen-host and offline sessions never reconnect.
        /// </summary>
        private ServerInfo? _serverToConnectTo;

        private readonly IPlatformInfo _platformInfo = AppServiceLocator.Get<IPlatformInfo>();
        private readonly IAppEventService _appEventService = AppServiceLocator.Get<IAppEventService>();
        private float _reconnectBackoffDelay = _initialReconnectBackoffDelay;
        
        private readonly IAppLaunchContext _appLaunchContext = AppServiceLocator.Get<IAppLaunchContext>();
        private readonly IGameServerSdkService _gameServerSdk = AppServiceLocator.Get<IGameServerSdkService>();
        private readonly ILocalPlayerInfoService _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();

        private readonly ICrossRoomFeaturesService _crossRoomFeaturesService = AppServiceLocator.Get<ICrossRoomFeaturesService>();
        
        private CrossRoomPlayerSpawner _crossRoomPlayerSpawner = new CrossRoomPlayerSpawner();
        
        /// <summary>
        /// A fixed name keeps this node's path, which keys its multiplayer branch, identical on
        /// every peer.
        /// </summary>
        public CrossRoomSession() {
            Name = "CrossRoomSession";
        }

        public override void _EnterTree() {
            // Scopes a separate MultiplayerAPI to this node's subtree, so cross-room traffic and
            // RPCs do not share the main game connection.
            GetTree().SetMultiplayer(MultiplayerApi.CreateDefaultInterface(), GetPath());

            SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());

            Multiplayer.ConnectedToServer += OnConnectedToServer;
            Multiplayer.ServerDisconnected += OnServerDisconnected;
            Multiplayer.ConnectionFailed += OnFailedToConnect;
            
            // With an auth callback set, new peers pass through an authentication phase before
            // Godot reports them as connected.
            SceneMultiplayer.AuthCallback = Callable.From<int, Variant, Error>(AuthCallback);
            SceneMultiplayer.PeerAuthenticating += OnPeerAuthenticating;
            SceneMultiplayer.PeerAuthenticationFailed += OnPeerAuthenticationFailed;

            // Server-side peer handlers are attached only when the game server SDK is in use, and
            // _ExitTree detaches them under the same check.
            if (_appLaunchContext.IsUsingGameServerSdk()) {
                Multiplayer.PeerConnected += ServerOnPeerConnected;
                Multiplayer.PeerDisconnected += ServerOnPeerDisconnected;
            }
            
            AppServiceLocator.Get<IAppEventService>().OnSessionEnded += OnGameSessionEnded;
        }

        public override void _Ready() {
            AddChild(_crossRoomPlayerSpawner, true);
        }

        public override void _ExitTree() {
            // Cancelling and clearing the target first means a pending reconnect exits at its
            // cancellation check, and one already past it finds no server.
            _reconnectLoopCancellation.Cancel();
            _serverToConnectTo = null;

            if (Multiplayer.HasMultiplayerPeer())
            {
                Log.Write($"(cross-room features) Ended session. Closing connection...");
                Multiplayer.MultiplayerPeer.Close();
            }

            Multiplayer.ConnectedToServer -= OnConnectedToServer;
            Multiplayer.ServerDisconnected -= OnServerDisconnected;
            Multiplayer.ConnectionFailed -= OnFailedToConnect;
            
            if (_appLaunchContext.IsUsingGameServerSdk()) {
                Multiplayer.PeerConnected -= ServerOnPeerConnected;
                Multiplayer.PeerDisconnected -= ServerOnPeerDisconnected;
            }
            
            AppServiceLocator.Get<IAppEventService>().OnSessionEnded -= OnGameSessionEnded;
            
            // Unregisters only if this is still the current session, so a newer session registered
            // meanwhile is left in place.
            if (_crossRoomFeaturesService.GetCurrentSessionOrNull() == this) {
                _crossRoomFeaturesService.Unregister(this);
            }
        }

        public void ChangeRoom(string roomName) {
            _crossRoomPlayerSpawner.ChangeRoom(roomName);
        }

        private void OnPeerAuthenticating(long id)
        {
            CompatibilityCheckUtils.HandlePeerAuthenticating(
                "cross-room session",
                SceneMultiplayer,
                _platformInfo,
                id
            );
        }

        private void OnPeerAuthenticationFailed(long id) {
            // On a client, a failed authentication counts as a failed connection and starts the
            // backoff retry. A server ignores it.
            if (!Multiplayer.IsServer()) {
                OnFailedToConnect();
            }
        }

        private Error AuthCallback(int id, Variant data) {
            var handled = CompatibilityCheckUtils.HandleAuthCallback(
                "cross-room session",
                SceneMultiplayer,
                _platformInfo,
                id,
                data
            );

            // An unhandled check on a client raises the compatibility-failure event, but the
            // callback returns Ok either way.
            if (!handled && !Multiplayer.IsServer())
            {
                _appEventService.CrossRoomCompatibilityCheckFailed();
            }
            
            return Error.Ok;
        }

        private void OnGameSessionEnded(SessionEndedReason reason)
        {
            // A change of room keeps this session and its connection alive. Every other end reason
            // frees the node.
            if (reason is SessionEndedReason.Deliberately.ChangingToRoom) {
                return;
            }
            
            QueueFree();
        }

        private void ServerOnPeerConnected(long id) {
            var peerCount = Multiplayer.GetPeers().Length;
            Log.Write($"Cross-room session - Peer {id} connected. Peer count: {peerCount}", LogLevel.Debug);

            // Per-connection settings exist only on a WebSocket peer, so other peer types skip the
            // heartbeat setup.
            var webSocketPeer = Multiplayer.MultiplayerPeer as WebSocketMultiplayerPeer;
            if (webSocketPeer != null) {
                var peer = webSocketPeer.GetPeer((int)id);
                if (peer != null) {
                    peer.HeartbeatInterval = 30;
                }
            }

            // Peer ids are narrowed to int for the SDK, as they are for GetPeer above.
            _gameServerSdk.OnCrossRoomPlayerAdded((int)id);
        }
        
        private void ServerOnPeerDisconnected(long id) {
            var peerCount = Multiplayer.GetPeers().Length;
            Log.Write($"Cross-room session - Peer {id} disconnected. Peer count: {peerCount}", LogLevel.Debug);
            _gameServerSdk.OnCrossRoomPlayerRemoved((int)id);
        }

        private void OnConnectedToServer() {
            Log.Write("Connected to cross-room server");

            RegisterSelfAndBootstrapLocalPlayer();
            // Resets the delay so the next outage starts again from the initial delay.
            _reconnectBackoffDelay = _initialReconnectBackoffDelay;
        }

        private void RegisterSelfAndBootstrapLocalPlayer() {
            _crossRoomFeaturesService.Register(this);

            // Missing player or room names fall back to fixed defaults, so RequestPresence always
            // gets non-null strings.
            var playerName = _localPlayerInfoService.TryGetName(out var name) ? name : "Player";
            var roomName = _localPlayerInfoService.TryGetSelectedRoomName(out var selectedRoomName)
                ? selectedRoomName
                : "Default";
            
            _crossRoomPlayerSpawner.RequestPresence(playerName, roomName);
        }
        
        private void OnFailedToConnect()
        {
            Log.Write($"Failed to connect to cross-room server, trying again in {_reconnectBackoffDelay} seconds...", LogLevel.Debug);
            ReconnectWithBackoffDelay();
        }

        private void OnServerDisconnected()
        {
            Log.Write($"Disconnected from cross-room server. Reconnecting in {_reconnectBackoffDelay} seconds...", LogLevel.Debug);

            // Unregisters so the service no longer hands out a disconnected session. The next
            // successful connect registers it again.
            if (_crossRoomFeaturesService.GetCurrentSessionOrNull() == this) {
                _crossRoomFeaturesService.Unregister(this);
            }
            
            ReconnectWithBackoffDelay();
        }

        /// <summary>
        /// Uses async void, so exceptions cannot reach a caller and are logged here. The delay is
        /// read when the wait starts and grows only after the attempt. A nested retry from a failed
        /// ConnectToServer therefore waits the same delay before the growth applies.
        /// </summary>
        private async void ReconnectWithBackoffDelay()
        {
            try
            {
                await this.WaitForSeconds(_reconnectBackoffDelay);
                if (_reconnectLoopCancellation.IsCancellationRequested)
                {
                    return;
                }

                // Copied locally so the null check and the connect use the same value.
                var serverToConnectTo = _serverToConnectTo;
                if (serverToConnectTo != null)
                {
                    ConnectToServer(serverToConnectTo);
                }

                _reconnectBackoffDelay *= _reconnectBackoffDelayFactor;
            }
            catch (Exception e)
            {
                Log.Write(e.ToString(), LogLevel.Error);
            }
        }
        
        /// <summary>
        /// Replacing MultiplayerPeer starts the attempt. Its outcome arrives later through
        /// ConnectedToServer or ConnectionFailed, not from this method.
        /// </summary>
        private void ConnectToServer(ServerInfo server) {
            Log.Write($"Creating cross-room features client peer on ip {server.Address}, port {server.Port}");
            
            var socketClient = new WebSocketMultiplayerPeer();
            var result = socketClient.CreateClient($"{server.Address}:{server.Port}");
            // CreateClient can fail before any network activity, and that path gets the same
            // backoff retry as a failed connection.
            if (result != Error.Ok) {
                Log.Write($"Failed to create cross-room features client: {result}", LogLevel.Error);
                ReconnectWithBackoffDelay();
                return;
            }

            Multiplayer.MultiplayerPeer = socketClient;
        }

        /// <summary>
        /// Logs the current peer count and changes no state.
        /// </summary>
        private void HandleServerInactivity() {
            var peerCount = Multiplayer.GetPeers().Length;
            Log.Write($"Cross room session: Handling inactivity - peer count: {peerCount}", LogLevel.Debug);
        }
        
        /// <summary>
        /// A dedicated server registers the session but spawns no local player, unlike
        /// InitListenServerHost. If peer creation fails, nothing is registered and nothing retries.
        /// </summary>
        public void InitServer(int port) {
            if (!TryCreateServerPeer(port)) {
                return;
            }

            _crossRoomFeaturesService.Register(this);
        }

        public void InitListenServerHost(int port) {
            if (!TryCreateServerPeer(port)) {
                return;
            }

            RegisterSelfAndBootstrapLocalPlayer();
        }

        public void InitLocalSinglePlayer()
        {
            Log.Write("Running cross-room features in local single-player mode");
            // Godot treats the offline peer as the server with id 1, so the local player can be
            // spawned without any network.
            Multiplayer.MultiplayerPeer = new OfflineMultiplayerPeer();
            RegisterSelfAndBootstrapLocalPlayer();
        }

        private bool TryCreateServerPeer(int port) {
            Log.Write($"Creating cross-room server peer on port {port}");
            
            WebSocketMultiplayerPeer socketServer = new WebSocketMultiplayerPeer();
            // The "*" bind address listens on all interfaces.
            Error error = socketServer.CreateServer(port, "*");
            if (error != Error.Ok) {
                Log.Write($"Failed to create cross-room server: {error}", LogLevel.Error);
                return false;
            }
            
            Multiplayer.MultiplayerPeer = socketServer;

            return true;
        }
        
        public void InitClient(string address, int port) {
            // Stored so reconnect attempts can reach the same server after a failure or
            // disconnect.
            _serverToConnectTo = new ServerInfo(address, port);
            ConnectToServer(_serverToConnectTo);
        }

        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties() {
            // Yields no properties, so the synchronizer created in _EnterTree replicates nothing
            // from this node itself.
            yield break;
        }

        public IEnumerable<CrossRoomPlayer> Players => _crossRoomPlayerSpawner.Players;

        /// <summary>
        /// Returns false once the node has been freed, letting holders of the interface detect a
        /// stale session.
        /// </summary>
        public bool IsValid() {
            return GodotObject.IsInstanceValid(this);
        }

        /// <summary>
        /// The explicit interface member forwards to Node.QueueFree, so freeing through the
        /// interface behaves like freeing the node directly.
        /// </summary>
        void ICrossRoomSession.QueueFree()
        {
            base.QueueFree();
        }
    }
}
