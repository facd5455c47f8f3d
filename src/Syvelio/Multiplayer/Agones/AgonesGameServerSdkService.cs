using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agones;
using Agones.Dev.Sdk;
using Google.Protobuf.Collections;
using Grpc.Core;
using Syvelio.Cloud.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;
using Syvelio.Utilities;
using static Agones.Dev.Sdk.GameServer.Types.Status.Types;

namespace Syvelio.Multiplayer.Agones;

/// <summary>
/// Reports this game server's lifecycle, health, ports and player lists to Agones through the SDK.
/// </summary>
public class AgonesGameServerSdkService : IGameServerSdkService
{
    private IPlatformInfo _platformInfo = null!;
    private readonly AgonesSDK _agonesSdk;
    private readonly CancellationTokenSource _healthLoopCancellation;

    public AgonesGameServerSdkService(IPlatformInfo platformInfo)
    {
        _platformInfo = platformInfo;
        _agonesSdk = new AgonesSDK();
        _healthLoopCancellation = new CancellationTokenSource();
    }

    public void Start()
    {
        HealthLoop();
    }

    /// <summary>
    /// Tell Agones that the Game Server is ready to take players
    /// </summary>
    public bool Ready()
    {
        var success = false;
        // Wait blocks the caller until Agones answers. Task.Run keeps the awaits on the thread
        // pool rather than on the blocked calling thread.
        Task.Run(async () =>
        {
            Log.Write("Requesting Game Server Ready...");

            //It is recommended to invoke this method only once all your setup is completed during your server process boot up.
            //Warning: Invoking this method is mandatory when using the SDK in Gameserver mode.
            var status = await _agonesSdk.ReadyAsync();
            // Any non-OK status makes this return false. The caller gets no exception.
            success = status.StatusCode == StatusCode.OK;

            if (status.StatusCode != StatusCode.OK)
            {
                Log.Write($"Agones SDK: [Error] {status.StatusCode} : {status.Detail}", LogLevel.Error);
            }
        }).Wait();

        return success;
    }

    /// <summary>
    /// Tell Agones that the Game Server is shutting down
    /// </summary>
    public bool Shutdown()
    {
        // The health loop is cancelled before shutdown is requested, so no health pings follow the
        // shutdown call.
        _healthLoopCancellation.Cancel();
        var success = false;
        Task.Run(async () =>
        {
            Log.Write("Requesting Game Server Shutdown...");

            //Marks the GameServer as the Shutdown state; at this point the GameServer will be shutdown and removed from the continuous GameServer allocation pool.
            var status = await _agonesSdk.ShutDownAsync();
            success = status.StatusCode == StatusCode.OK;

            if (status.StatusCode != StatusCode.OK)
            {
                Log.Write($"Agones SDK: [Error] {status.StatusCode} : {status.Detail}", LogLevel.Error);
            }
        }).Wait();

        return success;
    }

    /// <summary>
    /// this is meant to be an ongoing loop that is started by Start to keep reporting
    /// the game server's health until shutdown
    /// </summary>
    private async void HealthLoop()
    {
        try
        {
            Log.Write("Agones SDK: Starts HealthLoop.");
            // The loop ends only when Shutdown cancels the token or when an exception is thrown.
            while (!_healthLoopCancellation.IsCancellationRequested)
            {
                var result = await _agonesSdk.HealthAsync();
                if (result.StatusCode == StatusCode.OK)
                {
                    // There is a one-second gap between successful health pings.
                    await Task.Delay(1000);
                    continue;
                }

                Log.Write($"Health Checks: {result}", LogLevel.Warning);
            }
        }
        catch (Exception ex)
        {
            Log.Write(ex.ToString(), LogLevel.Error);
        }
    }

    /// <summary>
    /// Get the port number that the gameserver container is running on.
    /// This might not be the same as the port number advertised to players and
    /// external systems.
    /// </summary>
    public int GetServerPort(string portName)
    {
        //Get a reference to the Agones SDKs representation of the GameServer that it has been assigned to.
        //This contains all the state values for the that the GameServer instance has.
        var serverPort = 0;

        // This blocks the caller until the named port appears in the game server status.
        Task.Run(async () =>
        {
            var gameServer = await _agonesSdk.GetGameServerAsync();

            while (!(gameServer?.Status.Ports.Any(p => p.Name == portName) ?? false))
            {
                await Task.Delay(1000);
                gameServer = await _agonesSdk.GetGameServerAsync();
            }

            // Port_ is the container port, which is not necessarily the port advertised to
            // players.
            serverPort = gameServer.Status.Ports.First(p => p.Name == portName).Port_;
        }).Wait();

        return serverPort;
    }

    public HostingConfiguration GetHostingConfiguration()
    {
        var imageName = GetImageNameFromAppName(_platformInfo.AppName);
        var imageTag = _platformInfo.AppVersion;

        return new AgonesHostingConfiguration { ImageName = imageName, ImageTag = imageTag };
    }

    public async void OnPlayerAdded(int peerId)
    {
        try
        {
            // Peer ids are stored as decimal strings in the "players" list. Removal must use the
            // same format.
            await _agonesSdk.Beta().AppendListValueAsync("players", peerId.ToString());
        }
        catch (Exception ex)
        {
            Log.Write(ex.ToString(), LogLevel.Error);
        }
    }

    public async void OnPlayerRemoved(int peerId)
    {
        try
        {
            await _agonesSdk.Beta().DeleteListValueAsync("players", peerId.ToString());
        }
        catch (Exception ex)
        {
            Log.Write(ex.ToString(), LogLevel.Error);
        }
    }

    public async void OnCrossRoomPlayerAdded(int peerId)
    {
        try
        {
            // Cross-room players are kept in a separate list from the "players" list.
            await _agonesSdk.Beta().AppendListValueAsync("crossroom_players", peerId.ToString());
        }
        catch (Exception ex)
        {
            Log.Write(ex.ToString(), LogLevel.Error);
        }
    }

    public async void OnCrossRoomPlayerRemoved(int peerId)
    {
        try
        {
            await _agonesSdk.Beta().DeleteListValueAsync("crossroom_players", peerId.ToString());
        }
        catch (Exception ex)
        {
            Log.Write(ex.ToString(), LogLevel.Error);
        }
    }

    /// <summary>
    /// Turns the app name into an image name made of lowercase letters, digits, '.' and '-'. For
    /// example, "My App_v2" becomes "my-app-v2", and "--My.App--" becomes "my.app".
    /// </summary>
    public static string GetImageNameFromAppName(string appName)
    {
        appName = appName.ToLower();
        appName = System.Text.RegularExpressions.Regex.Replace(appName, @"[^a-z0-9.-]", "-");
        appName = System.Text.RegularExpressions.Regex.Replace(appName, @"(?<![a-z0-9])\.|\. (?![a-z0-9])", "-");
        // Leading and trailing runs of non-alphanumeric characters are trimmed.
        appName = System.Text.RegularExpressions.Regex.Replace(appName, @"^[^a-z0-9]+|[^a-z0-9]+$", "");
        return appName;
    }
}
