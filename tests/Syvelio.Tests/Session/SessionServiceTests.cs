/*
 * Runs SessionService against a local cloud server after a v1 login. The first test checks that
 * joining a hosted room allocates its room server and waits until that server is running. The
 * second checks that creating a session refuses an unknown player name and builds the room
 * container request with scenario ids and tags. Records are added to the server and read back from
 * it as JSON objects through _host.Server.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Syvelio.Cloud;
using Syvelio.Cloud.Models;
using Syvelio.Foundation;
using Syvelio.Session;
using Syvelio.Tests.Cloud;
using Xunit;

namespace Syvelio.Tests.Session;

/// <summary>
/// SessionService as ServiceLocatorInitializer builds it, against the cloud stand-in (v1 login).
/// </summary>
public class SessionServiceTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit starts and stops this host around each test through IAsyncLifetime.
    /// </summary>
    private readonly CloudTestHost _host = new();

    public Task InitializeAsync() => _host.InitializeAsync();
    public Task DisposeAsync() => _host.DisposeAsync();

    /// <summary>
    /// The session service is built from the client of a finished login, so the login comes first.
    /// </summary>
    private async Task<SessionService> Service(ILocalPlayerInfoService? player = null)
    {
        var (_, client) = await _host.LoggedInV1();
        return _host.Sessions(client, player);
    }

    [Fact]
    public async Task JoiningAHostedRoomAllocatesItsServerAndWaitsUntilItRuns()
    {
        var service = await Service();
        var container = _host.Server.Add("roomcontainers", new JsonObject { ["roomName"] = "Morning", ["appVersion"] = "1.2.0" });
        // The room instance points to its container by id, and isDefault marks it as that
        // container's default instance.
        var room = _host.Server.Add("roominstances", new JsonObject { ["roomContainerId"] = container["id"]!.DeepClone(), ["roomName"] = "Default", ["isDefault"] = true });

        // The join is not awaited yet, so the waiting state can be observed before the server
        // runs.
        var join = service.JoinHostedRoomServer(room["id"]!.GetValue<string>());
        // Polls until the service reports that it is waiting for the server to be ready.
        await CloudTestHost.WaitFor(() => service.IsWaitingForServerToBeReady() ? "waiting" : null);
        var server = await join.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal(RoomServerStatus.Running, server.Status);
        Assert.Equal(("127.0.0.1", 5555, 5556), (server.Ip, server.GetGamePort(), server.GetCrossRoomPort()));
        Assert.False(service.IsWaitingForServerToBeReady());
        // The join created exactly one room server record, stamped with allocatedAt.
        Assert.NotNull(Assert.Single(_host.Server.Items("roomservers"))["allocatedAt"]);
        await Assert.ThrowsAnyAsync<Exception>(() => service.JoinHostedRoomServer("no-such-room"));
    }

    [Fact]
    public async Task CreatingASessionNeedsThePlayerNameAndTagsTheContainer()
    {
        // The in-memory player settings hold no name, which is what makes creation fail below.
        var service = await Service(new LocalPlayerInfoService(new MemoryPlayerSettings()));
        var scenario = new ScenarioResponse { Id = "s-1", Versions = { new ScenarioVersion { Version = 1, AppVersion = "1.2.0", SceneUid = "uid://a" } } };

        // With no player name it throws InvalidOperationException before any room container is
        // written.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.CreateSessionWithDefaultInstance("Morning", scenario, "da", default));
        Assert.Empty(_host.Server.Items("roomcontainers"));

        // The request it sends once the name is known (the rest loads the scenario scene: engine).
        var request = service.CreateValidatedRoomContainerRequest("Morning", "Ada", scenario, "godot-engine", "1.2.0", "da");
        Assert.Equal(("Morning", "1.2.0", "Ada"), (request.RoomName, request.AppVersion, request.CreatedByName));
        Assert.Equal(new[] { "s-1" }, request.ScenarioIds);
        // The tags carry the engine project id and the language passed in.
        Assert.Equal(new Dictionary<string, string> { ["syvelioEngineProjectId"] = "godot-engine", ["language"] = "da" }, request.Tags);
        // An empty room name is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => service.CreateValidatedRoomContainerRequest("", "Ada", scenario, "p", "1", "da"));
    }
}
