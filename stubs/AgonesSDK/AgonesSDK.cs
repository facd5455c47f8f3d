// Stand-in for the Agones C# game-server SDK (NuGet id AgonesSDK, not served here), with only the
// members Syvelio calls. The real SDK talks gRPC to the Agones sidecar of the pod; this one keeps the
// sidecar's side in the process (LocalSdkServer): the state set by Ready/Shutdown, the health pings,
// the list values, and the ports it is configured with (environment variable AGONES_SDK_PORTS,
// "name=port,name=port", or LocalSdkServer.Ports).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Agones.Dev.Sdk;
using Grpc.Core;

namespace Agones
{
    /// <summary>The in-process side of the sidecar the SDK reports to.</summary>
    public static class LocalSdkServer
    {
        public static string State { get; set; } = "Scheduled";
        public static int HealthPings { get; set; }
        public static Dictionary<string, int> Ports { get; } = ParsePorts(Environment.GetEnvironmentVariable("AGONES_SDK_PORTS"));
        public static Dictionary<string, List<string>> Lists { get; } = new();

        public static Dictionary<string, int> ParsePorts(string? text)
        {
            var ports = new Dictionary<string, int>();
            foreach (var entry in (text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('=');
                if (parts.Length == 2 && int.TryParse(parts[1], out var port))
                {
                    ports[parts[0].Trim()] = port;
                }
            }
            return ports;
        }

        internal static List<string> List(string key)
        {
            lock (Lists)
            {
                if (!Lists.TryGetValue(key, out var list))
                {
                    Lists[key] = list = new List<string>();
                }
                return list;
            }
        }
    }

    public class AgonesSDK : IDisposable
    {
        private readonly Beta _beta = new();

        public Task<Status> ReadyAsync() => SetState("Ready");

        public Task<Status> ShutDownAsync() => SetState("Shutdown");

        public Task<Status> HealthAsync()
        {
            if (LocalSdkServer.State == "Shutdown")
            {
                return Task.FromResult(new Status(StatusCode.FailedPrecondition, "game server is shut down"));
            }
            LocalSdkServer.HealthPings++;
            return Task.FromResult(Status.DefaultSuccess);
        }

        public Task<GameServer> GetGameServerAsync()
        {
            var status = new GameServer.Types.Status { State = LocalSdkServer.State };
            status.Ports.AddRange(LocalSdkServer.Ports.Select(p => new GameServer.Types.Status.Types.Port { Name = p.Key, Port_ = p.Value }));
            return Task.FromResult(new GameServer { Status = status });
        }

        public Beta Beta() => _beta;

        public void Dispose()
        {
        }

        private static Task<Status> SetState(string state)
        {
            if (LocalSdkServer.State == "Shutdown")
            {
                return Task.FromResult(new Status(StatusCode.FailedPrecondition, "game server is shut down"));
            }
            LocalSdkServer.State = state;
            return Task.FromResult(Status.DefaultSuccess);
        }
    }

    /// <summary>Beta SDK features: lists. As in Agones, a value stands once in a list.</summary>
    public class Beta
    {
        public Task<bool> AppendListValueAsync(string key, string value)
        {
            var list = LocalSdkServer.List(key);
            lock (list)
            {
                if (list.Contains(value))
                {
                    return Task.FromResult(false);
                }
                list.Add(value);
                return Task.FromResult(true);
            }
        }

        public Task<bool> DeleteListValueAsync(string key, string value)
        {
            var list = LocalSdkServer.List(key);
            lock (list)
            {
                return Task.FromResult(list.Remove(value));
            }
        }
    }
}

namespace Agones.Dev.Sdk
{
    /// <summary>The SDK's view of the GameServer resource (the generated protobuf type, reduced).</summary>
    public sealed class GameServer
    {
        public Types.Status Status { get; set; } = new();

        public static class Types
        {
            public sealed class Status
            {
                public string State { get; set; } = "";
                public Google.Protobuf.Collections.RepeatedField<Types.Port> Ports { get; } = new();

                public static class Types
                {
                    public sealed class Port
                    {
                        public string Name { get; set; } = "";
                        public int Port_ { get; set; }
                    }
                }
            }
        }
    }
}
