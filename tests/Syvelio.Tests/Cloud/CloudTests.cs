using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Analytics;
using Syvelio.Cloud;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Models.Base;
using Syvelio.CloudV2.Auth;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.LMS;
using Xunit;

namespace Syvelio.Tests.Cloud;

/// <summary>
/// The cloud jobs through CloudClient, CloudApiClient and CloudAuthentication against the stand-in server.
/// </summary>
public class CloudTests : IAsyncLifetime
{
    private readonly CloudTestHost _host = new();

    public Task InitializeAsync() => _host.InitializeAsync();
    public Task DisposeAsync() => _host.DisposeAsync();

    private static SessionModeOnline Online(string roomId) => SessionMode.Online("container-1", "cross-1", roomId, "Room A",
        "en", "Morning class", "1234", null!, new ScenarioResponse { Id = "scenario-1", CourseId = "course-1" });

    [Fact]
    public async Task DeviceEnrolmentLogsInOnceTheCodeIsApproved()
    {
        _host.Server.Add("tenants", new JsonObject { ["id"] = "t1", ["displayName"] = "Org" });
        var (auth, client) = _host.BuildV2();
        var loggedIn = new TaskCompletionSource();
        auth.OnLogin += () => loggedIn.TrySetResult();
        // StartAuthenticateWithDeviceCode reads OS.GetUniqueId (engine); the polling job it starts is reached directly.
        var poll = (Task)typeof(CloudAuthentication).GetMethod("PollDeviceEnroll", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(auth, new object[] { new DeviceEnrollmentRequest { Code = "1A2B3C4D", DeviceId = "device-1" }, CancellationToken.None })!;

        await CloudTestHost.WaitFor(() => _host.Server.Approve("1A2B3C4D") ? "approved" : null);
        Assert.False(auth.IsLoggedIn);
        await poll.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(loggedIn.Task.IsCompleted);
        Assert.True(auth.IsLoggedIn);
        Assert.True(_host.PlayerSettings.HasKey("SyvelioCloudCredentials"));
        var me = await client.Device.GetCurrentDeviceDetails();
        Assert.True(me.Succeeded);
        Assert.Equal("Org", me.Data!.OrganizationName);
    }

    [Fact]
    public async Task SavedBrowserLoginResumesOnlyWhileTheServerAcceptsIt()
    {
        var (auth, client) = await _host.LoggedInV1();

        Assert.True(auth.IsLoggedIn);
        Assert.NotNull(_host.Find("checkins", c => (string?)c["origin"] == "godot"));
        Assert.True(_host.PlayerInfo.TryGetName(out var name));
        Assert.Equal("Ada Example", name);
        Assert.True((await client.UserProfile.GetUserProfile()).Succeeded);

        // The saved token says it is valid for an hour, but the server finds it expired: no login.
        _host.PlayerSettings.SetObject("SyvelioCloudCredentials", new Syvelio.Cloud.Auth.CloudCredentials
        {
            IdToken = CloudTestHost.IdToken("user-2", "Bob", DateTimeOffset.UtcNow.AddHours(-1)),
            ExpiresOnString = DateTime.UtcNow.AddHours(1).ToString("o")
        });
        var (staleAuth, _) = _host.BuildV1();
        Assert.False(await staleAuth.TryLoginWithSavedCredentials(default));
        Assert.False(staleAuth.IsLoggedIn);
    }

    [Fact]
    public async Task CreatedWorkspaceIsListed()
    {
        var (_, client) = await _host.LoggedInV1();
        var request = new CreateRoomContainerRequest("Workshop", "1.2.0")
        {
            ScenarioIds = new List<string> { "scenario-1" },
            Tags = new Dictionary<string, string> { ["syvelioEngineProjectId"] = "godot-engine" }
        };

        var created = await client.RoomContainers.Create(request);
        var page = await client.RoomContainers.GetPage(-1);

        Assert.True(created.Succeeded);
        var listed = Assert.Single(page.Data!.Items);
        Assert.Equal(created.Data!.Id, listed.Id);
        Assert.Equal("Workshop", listed.RoomName);
        Assert.Equal("godot-engine", listed.Tags["syvelioEngineProjectId"]);
        Assert.Equal(new[] { "scenario-1" }, listed.ScenarioIds);
    }

    [Fact]
    public async Task AllocatedRoomServerIsPolledToRunningWithItsPorts()
    {
        var (_, client) = await _host.LoggedInV1();
        var container = await client.RoomContainers.Create(new CreateRoomContainerRequest("Workshop", "1.2.0") { ScenarioIds = new List<string>() });
        var instance = await client.RoomInstances.Create(new CreateRoomInstanceRequest(container.Data!.Id, "scenario-1", "uid://scene", "Room A"));
        var id = instance.Data!.Id;

        // The order SessionService.JoinHostedRoomServer takes.
        var status = await client.RoomServers.GetRoomServerStatus(new GetRoomServerStatusRequest { RoomInstanceId = id });
        Assert.Equal(RoomServerStatus.Unknown, status.Data!.Status);
        await client.RoomServers.AddRoomServerItem(new AddRoomServerItemRequest { RoomInstanceId = id });
        await client.RoomServers.AllocateRoomServer(new AllocateRoomServerRequest { RoomInstanceId = id });
        var seen = new List<RoomServerStatus>();
        RoomServerResponse host;
        do
        {
            host = (await client.RoomServers.GetRoomServerHost(new GetRoomServerHostRequest { RoomInstanceId = id })).Data!;
            seen.Add(host.Status);
            await Task.Delay(50);
        } while (host.Status != RoomServerStatus.Running && seen.Count < 100);

        Assert.Equal(RoomServerStatus.Queued, seen[0]);
        Assert.Equal(RoomServerStatus.Running, host.Status);
        Assert.Equal("127.0.0.1", host.Ip);
        Assert.Equal(5555, host.GetGamePort());
        Assert.Equal(5556, host.GetCrossRoomPort());
    }

    [Fact]
    public async Task ActivityLogIsPostedWhileThePlayerIsInAnOnlineSession()
    {
        var (_, client) = await _host.LoggedInV1();
        _ = new ActivityLogService(client, _host.PlayerInfo);

        _host.PlayerInfo.NotifyLocalPlayerJoinSession(Online("room-9"));
        var log = await CloudTestHost.WaitFor(() => _host.Find("activitylogs", _ => true));
        _host.PlayerInfo.ClearLocalPlayerSessionInfo();

        Assert.Equal(1, (int)log["type"]!);
        Assert.Equal("Room A", (string?)log["sessionName"]);
        Assert.Equal("scenario-1", (string?)log["scenarioId"]);
        Assert.Equal("course-1", (string?)log["courseId"]);
        Assert.StartsWith("room-9,", (string?)log["sequenceId"]);
        Assert.True(Guid.TryParse(((string)log["sequenceId"]!)["room-9,".Length..], out _));
    }

    [Fact]
    public async Task EnteringAnOnlineSessionPushesTheEnterSessionEvent()
    {
        var (_, client) = await _host.LoggedInV2();
        _host.PlayerInfo.SetDeviceDetails(new DeviceDetails { PlayerExternalId = "learner-7" });
        _ = new AnalyticsService(client, _host.PlayerInfo);

        _host.PlayerInfo.NotifyLocalPlayerJoinSession(SessionMode.LanHost("lan"));
        _host.PlayerInfo.NotifyLocalPlayerJoinSession(Online("room-9"));
        var pushed = await CloudTestHost.WaitFor(() => _host.Find("analyticsevents", _ => true));

        Assert.Single(_host.Server.Items("analyticsevents"));
        Assert.Equal("EnterSession", (string?)pushed["eventType"]);
        Assert.Equal("learner-7", (string?)pushed["name"]);
        var properties = JsonNode.Parse((string)pushed["properties"]!)!;
        Assert.Equal("Morning class", (string?)properties["sessionName"]);
        Assert.Equal("learner-7", (string?)properties["name"]);
    }

    [Fact]
    public async Task DisplayNameComesFromMoodleThenXApiThenTheUsername()
    {
        var (_, client) = await _host.LoggedInV2(useMoodle: true);
        var lms = new LmsService(_host.Settings(true, useMoodle: true), client);
        _host.Server.Add("moodleusers", new JsonObject { ["username"] = "ada", ["name"] = "Ada Lovelace" });
        _host.Server.Add("xapiagents", new JsonObject
        {
            ["name"] = "Bob Builder", ["account"] = new JsonObject { ["name"] = "bob+lab@school.example", ["homePage"] = LmsService.DefaultHomePage }
        });

        Assert.Equal(("Ada Lovelace", true), await lms.GetDisplayNameAndValidityCheck("ada", default));
        Assert.Equal(("Bob Builder", true), await lms.GetDisplayNameAndValidityCheck("bob+lab@school.example", default));
        Assert.Equal(("carol", false), await lms.GetDisplayNameAndValidityCheck("carol", default));
    }

    [Fact]
    public async Task RefusedRequestCarriesTheBridgeErrorCode()
    {
        _host.Server.Add("tenants", new JsonObject { ["id"] = "t1", ["displayName"] = "Org" });
        _host.Server.Add("users", new JsonObject { ["id"] = "trainee-1", ["name"] = "T", ["tenantRoles"] = new JsonObject { ["t1"] = "Trainee" } });
        var (_, client) = await _host.LoggedInV1("trainee-1");
        _host.PlayerSettings.SetString("SelectedTenantId", "t1");

        var profile = await client.UserProfile.GetUserProfile();
        var response = await client.RoomContainers.Create(new CreateRoomContainerRequest("Workshop", "1.2.0") { ScenarioIds = new List<string>() });

        Assert.Equal(UserRole.Trainee, profile.Data!.TenantRoles["t1"]);
        Assert.False(response.Succeeded);
        Assert.Equal(403, response.StatusCode);
        Assert.Equal("bridge-009-insufficientuserrole", response.CloudErrorCode);
        var thrown = Assert.Throws<CloudErrorCodeException>(() => response.ThrowOnInvalidResponse());
        Assert.Equal("bridge-009-insufficientuserrole", thrown.CloudErrorCode);
    }

    [Fact]
    public async Task PagesAreFollowedByTheirContinueToken()
    {
        for (var i = 0; i < 5; i++) _host.Server.Add("tenants", new JsonObject { ["id"] = $"t{i}", ["displayName"] = $"Org {i}" });
        var (_, client) = await _host.LoggedInV2();

        var names = new List<string>();
        string? token = null;
        var pages = 0;
        do
        {
            var page = (await client.Tenant.GetPage(2, token)).Data!;
            names.AddRange(page.Items.ConvertAll(t => t.Name));
            token = page.ContinueToken;
            pages++;
            Assert.Equal(page.HasMorePages, pages < 3);
        } while (token != null && pages < 10);

        Assert.Equal(new[] { "Org 0", "Org 1", "Org 2", "Org 3", "Org 4" }, names);
        Assert.Equal(5, (await client.Tenant.GetPage()).Data!.Items.Count);
    }
}
