/*
 * Checks the hosted-server side of the Agones and PlayFab SDK services against local in-process
 * SDKs, whose state is static. With Agones, the ports from the local SDK server reach
 * AppLaunchContext under --hosted. Ready and Shutdown set the server state, and players and
 * cross-room players go to separate lists. With PlayFab, cross-room players join the same
 * connected-player list as players. The compatibility data that the auth handlers compare is also
 * checked.
 */
using System.Linq;
using System.Reflection;
using System.Text;
using Agones;
using Microsoft.Playfab.Gaming.GSDK.CSharp;
using Syvelio.Cloud.Models;
using Syvelio.Foundation;
using Syvelio.Multiplayer;
using Syvelio.Multiplayer.Agones;
using Syvelio.Multiplayer.PlayFab;
using Syvelio.Tests.App;
using Syvelio.Tests.Cloud;
using Xunit;

namespace Syvelio.Tests.Multiplayer;

/// <summary>
/// The hosted-server side of the game-server SDKs, against their stand-ins (process-wide state, so one class).
/// </summary>
public class GameServerSdkTests
{
    [Fact]
    public void AgonesHostedServerGetsItsPortsReportsReadyAndKeepsThePlayerLists()
    {
        // The local SDK server's port table is keyed by these names.
        LocalSdkServer.Ports["game"] = 7777;
        LocalSdkServer.Ports["crossroom"] = 7778;
        var sdk = new AgonesGameServerSdkService(new TestPlatformInfo());
        var launch = new AppLaunchContext(new[] { "--hosted" }, sdk);

        sdk.Start();
        Assert.True(launch.GetServerPorts(out var game, out var crossRoom));
        Assert.Equal((7777, 7778), (game, crossRoom));
        Assert.True(sdk.Ready());
        Assert.Equal("Ready", LocalSdkServer.State);

        // Ids go into the lists as strings. Removing player 2 leaves its cross-room entry, because
        // the two lists are kept apart.
        sdk.OnPlayerAdded(2);
        sdk.OnPlayerAdded(3);
        sdk.OnCrossRoomPlayerAdded(2);
        sdk.OnPlayerRemoved(2);
        Assert.Equal(new[] { "3" }, LocalSdkServer.Lists["players"]);
        Assert.Equal(new[] { "2" }, LocalSdkServer.Lists["crossroom_players"]);

        var hosting = Assert.IsType<AgonesHostingConfiguration>(sdk.GetHostingConfiguration());
        // The image name is the app name "My App_v2" in lower case, with the space and underscore
        // turned into hyphens.
        Assert.Equal(("my-app-v2", "1.2.0"), (hosting.ImageName, hosting.ImageTag));

        Assert.True(sdk.Shutdown());
        Assert.Equal("Shutdown", LocalSdkServer.State);
    }

    [Fact]
    public void PlayFabReportsCrossRoomPlayersWithThePlayers()
    {
        var sdk = new PlayFabGameServerSdkService(new TestCloudSettings());
        sdk.OnPlayerAdded(5);
        sdk.OnCrossRoomPlayerAdded(9);
        // The ids are sorted because the order of the connected-player list is not asserted.
        Assert.Equal(new[] { "5", "9" }, GameserverSDK.ConnectedPlayers.Select(p => p.PlayerId).OrderBy(id => id));

        sdk.OnCrossRoomPlayerRemoved(9);
        Assert.Equal("5", Assert.Single(GameserverSDK.ConnectedPlayers).PlayerId);
    }

    [Fact]
    public void CompatibilityDataNamesTheAppAndItsVersion()
    {
        // The auth handlers need a SceneMultiplayer (engine); the data they compare is reached directly.
        static string Data(IPlatformInfo info) => Encoding.UTF8.GetString((byte[])typeof(CompatibilityCheckUtils)
            .GetMethod("GetCompatibilityCheckData", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { info })!);

        // The data is "compat:v1", then the app name and version, joined by commas, so a change of
        // version alone changes the data.
        Assert.Equal("compat:v1,My App_v2,1.2.0", Data(new TestPlatformInfo()));
        Assert.NotEqual(Data(new TestPlatformInfo()), Data(new TestPlatformInfo { AppVersion = "1.2.1" }));
    }
}
