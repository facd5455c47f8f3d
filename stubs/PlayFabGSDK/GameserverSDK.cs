// Stand-in for the PlayFab game-server SDK (NuGet id com.playfab.csharpgsdk, not served here), with only
// the members Syvelio calls. The real SDK reads the agent's JSON config file (environment variable
// GSDK_CONFIG_FILE) and heartbeats to the PlayFab agent; this one reads the game ports from the same
// file ("gamePorts": { "name": "port" }) and keeps the state and the connected players in the process,
// with no agent: ReadyForPlayers goes straight to Active.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Microsoft.Playfab.Gaming.GSDK.CSharp
{
    public enum GameState
    {
        Initializing,
        StandingBy,
        Active,
        Terminating
    }

    public class ConnectedPlayer
    {
        public ConnectedPlayer(string playerid)
        {
            PlayerId = playerid;
        }

        public string PlayerId { get; set; }
    }

    public class GamePort
    {
        public GamePort(string name, int serverListeningPort, int clientConnectionPort)
        {
            Name = name;
            ServerListeningPort = serverListeningPort;
            ClientConnectionPort = clientConnectionPort;
        }

        public string Name { get; }
        public int ServerListeningPort { get; }
        public int ClientConnectionPort { get; }
    }

    public class GameServerConnectionInfo
    {
        public GameServerConnectionInfo(IEnumerable<GamePort> gamePortsConfiguration)
        {
            GamePortsConfiguration = gamePortsConfiguration.ToList();
        }

        public IEnumerable<GamePort> GamePortsConfiguration { get; }
    }

    public static class GameserverSDK
    {
        private static readonly object Lock = new();
        private static GameServerConnectionInfo? _connectionInfo;

        public static GameState State { get; private set; } = GameState.Initializing;

        /// <summary>The players last reported (stand-in accessor; the agent would receive them).</summary>
        public static IReadOnlyList<ConnectedPlayer> ConnectedPlayers { get; private set; } = Array.Empty<ConnectedPlayer>();

        public static void Start(bool debugLogs = false)
        {
            lock (Lock)
            {
                _connectionInfo ??= new GameServerConnectionInfo(ReadGamePorts());
            }
        }

        public static bool ReadyForPlayers()
        {
            lock (Lock)
            {
                if (State == GameState.Terminating)
                {
                    return false;
                }
                State = GameState.Active;
                return true;
            }
        }

        public static GameServerConnectionInfo GetGameServerConnectionInfo()
        {
            lock (Lock)
            {
                return _connectionInfo ?? throw new InvalidOperationException("GameserverSDK.Start was not called.");
            }
        }

        public static void UpdateConnectedPlayers(IList<ConnectedPlayer> currentlyConnectedPlayers)
        {
            lock (Lock)
            {
                ConnectedPlayers = currentlyConnectedPlayers.ToList();
            }
        }

        private static IEnumerable<GamePort> ReadGamePorts()
        {
            var path = Environment.GetEnvironmentVariable("GSDK_CONFIG_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return Enumerable.Empty<GamePort>();
            }

            using var document = JsonDocument.Parse(File.ReadAllText(path));
            if (!document.RootElement.TryGetProperty("gamePorts", out var ports))
            {
                return Enumerable.Empty<GamePort>();
            }

            return ports.EnumerateObject()
                .Select(p => (p.Name, Port: int.Parse(p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()! : p.Value.GetRawText())))
                .Select(p => new GamePort(p.Name, p.Port, p.Port))
                .ToList();
        }
    }
}
