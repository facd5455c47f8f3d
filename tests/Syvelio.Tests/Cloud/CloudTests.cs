/*
 * Drives the cloud jobs end to end against a CloudServerStandIn: device and browser login,
 * resuming and refreshing saved logins, creating, finding, listing and deleting sessions, logout,
 * activity-log and analytics posts, LMS display names, and error codes on refused requests. xUnit
 * builds a new instance per test, so each test gets a fresh CloudTestHost and server records or
 * saved settings never carry over. Where a public entry point reads engine state, the test calls
 * the private step behind it by reflection, or sends the token request itself. Posts that happen
 * in the background are awaited with CloudTestHost.WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Analytics;
using Syvelio.Cloud;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Utilities;
using Syvelio.CloudV2.Auth;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.LMS;
using Syvelio.Session;
using Syvelio.Stubs.CloudServer;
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

    /// <summary>
    /// The session name "Room A", description "Morning class", scenario "scenario-1" and course
    /// "course-1" set here are what the activity-log and analytics tests assert on.
    /// </summary>
    private static SessionModeOnline Online(string roomId) => SessionMode.Online("container-1", "cross-1", roomId, "Room A",
        "en", "Morning class", "1234", null!, new ScenarioResponse { Id = "scenario-1", CourseId = "course-1" });

    /// <summary>
    /// Finds a non-public instance method by name. If the name is wrong, GetMethod returns null and
    /// the call fails with NullReferenceException.
    /// </summary>
    private static object? CallPrivate(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, args);

    /// <summary>
    /// SessionService as ServiceLocatorInitializer builds it, and a session made with the container request it sends
    /// (CreateSessionWithDefaultInstance goes on to load the scenario scene, which needs the engine).
    /// </summary>
    private async Task<(SessionService Sessions, RoomContainerResponse Created)> CreateSession(CloudClient client)
    {
        var sessions = _host.Sessions(client);
        // The validated request comes from SessionService, but the container is created directly
        // through the client.
        var request = sessions.CreateValidatedRoomContainerRequest("Morning", "Ada", new ScenarioResponse { Id = "scenario-1" }, "godot-engine", "1.2.0", "en");
        var created = await client.RoomContainers.Create(request);
        Assert.True(created.Succeeded);
        return (sessions, created.Data!);
    }

    [Fact]
    public async Task DeviceEnrolmentLogsInOnceTheCodeIsApproved()
    {
        // This tenant's displayName is what the enrolled device's details report as
        // OrganizationName at the end.
        _host.Server.Add("tenants", new JsonObject { ["id"] = "t1", ["displayName"] = "Org" });
        var (auth, client) = _host.BuildV2();
        var loggedIn = new TaskCompletionSource();
        auth.OnLogin += () => loggedIn.TrySetResult();
        // StartAuthenticateWithDeviceCode reads OS.GetUniqueId (engine); the polling job it starts is reached directly.
        var poll = (Task)CallPrivate(auth, "PollDeviceEnroll", new DeviceEnrollmentRequest { Code = "1A2B3C4D", DeviceId = "device-1" }, CancellationToken.None)!;

        // Approve is retried every 50 ms until it reports success, timing out after the default 8
        // s.
        await CloudTestHost.WaitFor(() => _host.Server.Approve("1A2B3C4D") ? "approved" : null);
        // Approval alone does not log in; the running poll has to pick it up.
        Assert.False(auth.IsLoggedIn);
        // The poll must end within 10 s, or WaitAsync throws.
        await poll.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(loggedIn.Task.IsCompleted);
        Assert.True(auth.IsLoggedIn);
        Assert.True(_host.PlayerSettings.HasKey("SyvelioCloudCredentials"));
        var me = await client.Device.GetCurrentDeviceDetails();
        Assert.True(me.Succeeded);
        Assert.Equal("Org", me.Data!.OrganizationName);
    }

    [Fact]
    public async Task BrowserLoginLogsInOnceItsCodeIsApprovedAndIsRefreshedWhenItResumes()
    {
        var (auth, _) = _host.BuildV1();
        var loggedIn = new TaskCompletionSource();
        auth.OnLogin += () => loggedIn.TrySetResult();
        using var stop = new CancellationTokenSource();
        var login = await auth.StartAuthenticateWithDeviceCode(stop.Token);
        // Its poll sends the device id read from the engine (OS.GetUniqueId), so it is stopped in its first wait;
        // each round is the token request it sends, whose answer goes to its own handlers.
        stop.Cancel();
        // The server's device-code record is found by the user code the login returned; its
        // deviceCode is what the token request must carry.
        var deviceCode = (string)_host.Find("devicecodes", g => (string?)g["userCode"] == login.UserCode)!["deviceCode"]!;
        using var http = new HttpClient();
        async Task<string> PollToken() => await (await http.PostAsync(CloudUrlUtils.GetOidcTokenUrl(new TestPlatformSettings(), _host.Settings(false)),
            new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = "client",
                ["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code",
                ["device_code"] = deviceCode
            }))).Content.ReadAsStringAsync();

        Assert.True(login.Succeeded);
        Assert.Equal(_host.Server.Url + "/activate", login.ActivationUrl);
        // Before approval, the token answer handled by HandleDeviceCodePollFail returns false and
        // leaves the login unset.
        Assert.False((bool)CallPrivate(auth, "HandleDeviceCodePollFail", await PollToken())!);
        Assert.False(auth.IsLoggedIn);
        Assert.True(_host.Server.ApproveLogin(login.UserCode, "Ada Lovelace"));
        // After ApproveLogin, the same request's answer goes to the success handler. That handler
        // logs in, raises OnLogin and stores the approved name in PlayerInfo.
        await (Task)CallPrivate(auth, "HandleDeviceCodePollSuccess", await PollToken(), CancellationToken.None)!;
        Assert.True(loggedIn.Task.IsCompleted);
        Assert.True(auth.IsLoggedIn);
        Assert.True(_host.PlayerInfo.TryGetName(out var name));
        Assert.Equal("Ada Lovelace", name);

        // The saved login, its token about to expire, is refreshed at the token route when the program starts again.
        var saved = _host.PlayerSettings.GetObject<Syvelio.Cloud.Auth.CloudCredentials>("SyvelioCloudCredentials");
        // Moves the saved expiry to one minute ahead. The resumed login then has to refresh, and
        // the check below expects a new expiry more than 30 minutes out.
        saved.ExpiresOnString = DateTime.UtcNow.AddMinutes(1).ToString("o");
        _host.PlayerSettings.SetObject("SyvelioCloudCredentials", saved);
        var (resumed, client) = _host.BuildV1();
        Assert.True(await resumed.TryLoginWithSavedCredentials(default));
        Assert.True(_host.PlayerSettings.GetObject<Syvelio.Cloud.Auth.CloudCredentials>("SyvelioCloudCredentials").ExpiresOn.ToUniversalTime() > DateTime.UtcNow.AddMinutes(30));
        Assert.Equal("Ada Lovelace", (await client.UserProfile.GetUserProfile()).Data!.Name);
    }

    [Fact]
    public async Task SavedLoginWhoseRefreshIsRejectedDoesNotResume()
    {
        // The refresh token was never issued by the server, and the token expires within a minute,
        // so resuming depends on a refresh the server refuses.
        _host.PlayerSettings.SetObject("SyvelioCloudCredentials", new Syvelio.Cloud.Auth.CloudCredentials
        {
            IdToken = CloudServerStandIn.IdToken("user-1", "Ada", DateTimeOffset.UtcNow.AddMinutes(1)),
            RefreshToken = "never-issued",
            ExpiresOnString = DateTime.UtcNow.AddMinutes(1).ToString("o")
        });
        var (auth, _) = _host.BuildV1();

        Assert.False(await auth.TryLoginWithSavedCredentials(default));
        Assert.False(auth.IsLoggedIn);
        // No check-in is posted; the check-in seen in the resume test follows only a successful
        // login.
        Assert.Empty(_host.Server.Items("checkins"));
    }

    [Fact]
    public async Task RefreshAnsweredWithoutARefreshTokenKeepsTheOldOne()
    {
        var idToken = CloudServerStandIn.IdToken("user-1", "Ada", DateTimeOffset.UtcNow.AddHours(1));
        // The answer carries an id token and expiry but no refresh_token.
        var tokenRoute = new TokenRoute($"{{\"id_token\":\"{idToken}\",\"expires_in\":3600}}");
        var credentials = new Syvelio.Cloud.Auth.RefreshableCloudCredentials(new TestPlatformSettings(), _host.Settings(false),
            new Syvelio.Cloud.Auth.CloudCredentials { IdToken = idToken, RefreshToken = "refresh-1" }, tokenRoute);

        // Two refreshes in a row: the second shows whether the first answer replaced the kept
        // refresh token.
        await credentials.Refresh(default);
        await credentials.Refresh(default);

        Assert.Equal(2, tokenRoute.RefreshTokensSent.Count);
        // Both requests sent "refresh-1", so the answer without a refresh token left the old one
        // in place.
        Assert.All(tokenRoute.RefreshTokensSent, sent => Assert.Equal("refresh-1", sent));
    }

    /// <summary>
    /// A token route that answers every refresh with the same body, keeping the refresh tokens it was sent.
    /// </summary>
    private sealed class TokenRoute(string answer) : IHttpClient
    {
        public readonly List<string> RefreshTokensSent = new();

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Reads the form-encoded body and records its refresh_token field. A request without a
            // body or that field is not handled here.
            var form = System.Web.HttpUtility.ParseQueryString(await request.Content!.ReadAsStringAsync(cancellationToken));
            RefreshTokensSent.Add(form["refresh_token"]!);
            return new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent(answer) };
        }
    }

    [Fact]
    public async Task CreatedSessionIsJoinedByItsPin()
    {
        var (_, client) = await _host.LoggedInV1();
        // Two containers are created with separate SessionService instances. The pin lookup below
        // runs on the first service for the second container, so it is not limited to containers
        // that service created.
        var (sessions, _) = await CreateSession(client);
        var (_, created) = await CreateSession(client);

        var joined = await sessions.GetRoomContainerByPin(created.RoomPin!);

        Assert.Equal(created.Id, joined.Id);
    }

    [Fact]
    public async Task MistypedPinFindsNoSession()
    {
        var (_, client) = await _host.LoggedInV1();
        var (sessions, created) = await CreateSession(client);
        // Changes only the last character, turning a trailing '0' into '1' and anything else into
        // '0'. For example, "1234" becomes "1230" and "1230" becomes "1231", so the result always
        // differs from the real pin.
        var mistyped = created.RoomPin![..^1] + (created.RoomPin[^1] == '0' ? '1' : '0');

        // ThrowsAsync requires exactly System.Exception, not a subclass.
        var thrown = await Assert.ThrowsAsync<Exception>(() => sessions.GetRoomContainerByPin(mistyped));
        Assert.Equal($"Cannot find room with ID: {mistyped}", thrown.Message);
    }

    [Fact]
    public async Task DeletedSessionIsNoLongerListed()
    {
        var (_, client) = await _host.LoggedInV1();
        var (sessions, created) = await CreateSession(client);
        Assert.Single(await sessions.GetAllValidSessions(default));

        await sessions.DeleteSession(created.Id, default);

        Assert.Empty(await sessions.GetAllValidSessions(default));
    }

    [Fact]
    public async Task EachTenantListsOnlyItsOwnSessions()
    {
        var (_, client) = await _host.LoggedInV2();
        // The selected tenant is read from player settings, so switching it between calls changes
        // which sessions are listed.
        _host.PlayerSettings.SetString("SelectedTenantId", "t1");
        var (sessions, created) = await CreateSession(client);

        _host.PlayerSettings.SetString("SelectedTenantId", "t2");
        Assert.Empty(await sessions.GetAllValidSessions(default));
        _host.PlayerSettings.SetString("SelectedTenantId", "t1");
        Assert.Equal(created.Id, Assert.Single(await sessions.GetAllValidSessions(default)).Id);
    }

    [Fact]
    public async Task LogoutUnregistersTheDeviceAndForgetsItsLogin()
    {
        var (auth, client) = await _host.LoggedInV2();
        var loggedOut = false;
        auth.OnLogout += () => loggedOut = true;

        // Logout also deletes the device record on the server and removes the saved credentials.
        await auth.Logout(client);

        Assert.True(loggedOut);
        Assert.False(auth.IsLoggedIn);
        Assert.False(_host.PlayerSettings.HasKey("SyvelioCloudCredentials"));
        Assert.Empty(_host.Server.Items("devices"));
    }

    [Fact]
    public async Task SavedBrowserLoginResumesOnlyWhileTheServerAcceptsIt()
    {
        var (auth, client) = await _host.LoggedInV1();

        Assert.True(auth.IsLoggedIn);
        // A successful resume posts a check-in with origin "godot".
        Assert.NotNull(_host.Find("checkins", c => (string?)c["origin"] == "godot"));
        Assert.True(_host.PlayerInfo.TryGetName(out var name));
        Assert.Equal("Ada Example", name);
        Assert.True((await client.UserProfile.GetUserProfile()).Succeeded);

        // The saved token says it is valid for an hour, but the server finds it expired: no login.
        _host.PlayerSettings.SetObject("SyvelioCloudCredentials", new Syvelio.Cloud.Auth.CloudCredentials
        {
            IdToken = CloudServerStandIn.IdToken("user-2", "Bob", DateTimeOffset.UtcNow.AddHours(-1)),
            ExpiresOnString = DateTime.UtcNow.AddHours(1).ToString("o")
        });
        var (staleAuth, _) = _host.BuildV1();
        Assert.False(await staleAuth.TryLoginWithSavedCredentials(default));
        Assert.False(staleAuth.IsLoggedIn);
    }

    [Fact]
    public async Task ActivityLogIsPostedWhileThePlayerIsInAnOnlineSession()
    {
        var (_, client) = await _host.LoggedInV1();
        // The service is not kept; it acts through the PlayerInfo session notifications it
        // subscribes to.
        _ = new ActivityLogService(client, _host.PlayerInfo);

        _host.PlayerInfo.NotifyLocalPlayerJoinSession(Online("room-9"));
        // The log is posted in the background, so the test polls for it before clearing the
        // session.
        var log = await CloudTestHost.WaitFor(() => _host.Find("activitylogs", _ => true));
        _host.PlayerInfo.ClearLocalPlayerSessionInfo();

        Assert.Equal(1, (int)log["type"]!);
        Assert.Equal("Room A", (string?)log["sessionName"]);
        Assert.Equal("scenario-1", (string?)log["scenarioId"]);
        Assert.Equal("course-1", (string?)log["courseId"]);
        Assert.StartsWith("room-9,", (string?)log["sequenceId"]);
        // The sequence id is the room id, a comma, then a GUID.
        Assert.True(Guid.TryParse(((string)log["sequenceId"]!)["room-9,".Length..], out _));
    }

    [Fact]
    public async Task EnteringAnOnlineSessionPushesTheEnterSessionEvent()
    {
        var (_, client) = await _host.LoggedInV2();
        _host.PlayerInfo.SetDeviceDetails(new DeviceDetails { PlayerExternalId = "learner-7" });
        _ = new AnalyticsService(client, _host.PlayerInfo);

        // A LAN session is joined first and must push nothing. Assert.Single below checks that
        // only the online join produced an event.
        _host.PlayerInfo.NotifyLocalPlayerJoinSession(SessionMode.LanHost("lan"));
        _host.PlayerInfo.NotifyLocalPlayerJoinSession(Online("room-9"));
        var pushed = await CloudTestHost.WaitFor(() => _host.Find("analyticsevents", _ => true));

        Assert.Single(_host.Server.Items("analyticsevents"));
        Assert.Equal("EnterSession", (string?)pushed["eventType"]);
        Assert.Equal("learner-7", (string?)pushed["name"]);
        // Properties arrive as a JSON string inside the event and are parsed separately.
        var properties = JsonNode.Parse((string)pushed["properties"]!)!;
        Assert.Equal("Morning class", (string?)properties["sessionName"]);
        Assert.Equal("learner-7", (string?)properties["name"]);
    }

    [Fact]
    public async Task EnteringAnOnlineSessionWithoutAnAnalyticsEndpointStillJoins()
    {
        var (_, client) = await _host.LoggedInV1();
        _host.PlayerInfo.SetDeviceDetails(new DeviceDetails { PlayerExternalId = "learner-7" });
        _ = new AnalyticsService(client, _host.PlayerInfo);

        // The v1 client has no analytics API. The join must not throw, and the failure only shows
        // as an error line on RecordingConsole.
        _host.PlayerInfo.NotifyLocalPlayerJoinSession(Online("room-9"));

        Assert.Null(client.Analytics);
        Assert.Contains(RecordingConsole.Instance.Lines, line => line.StartsWith("error: Failed to push EnterSession event"));
    }

    [Fact]
    public async Task DisplayNameComesFromMoodleThenXApiThenTheUsername()
    {
        var (_, client) = await _host.LoggedInV2(useMoodle: true);
        var lms = new LmsService(_host.Settings(true, useMoodle: true), client);
        // A Moodle user wins for its username. The xAPI agent below matches when its account name
        // equals the username and its homePage is LmsService.DefaultHomePage.
        _host.Server.Add("moodleusers", new JsonObject { ["username"] = "ada", ["name"] = "Ada Lovelace" });
        _host.Server.Add("xapiagents", new JsonObject
        {
            ["name"] = "Bob Builder",
            ["account"] = new JsonObject { ["name"] = "bob+lab@school.example", ["homePage"] = LmsService.DefaultHomePage }
        });

        Assert.Equal(("Ada Lovelace", true), await lms.GetDisplayNameAndValidityCheck("ada", default));
        Assert.Equal(("Bob Builder", true), await lms.GetDisplayNameAndValidityCheck("bob+lab@school.example", default));
        // An unknown username falls back to itself, with the validity flag false.
        Assert.Equal(("carol", false), await lms.GetDisplayNameAndValidityCheck("carol", default));
    }

    [Fact]
    public async Task RefusedRequestCarriesTheBridgeErrorCode()
    {
        _host.Server.Add("tenants", new JsonObject { ["id"] = "t1", ["displayName"] = "Org" });
        // This user holds only the Trainee role in t1, which the server refuses for creating
        // rooms.
        _host.Server.Add("users", new JsonObject { ["id"] = "trainee-1", ["name"] = "T", ["tenantRoles"] = new JsonObject { ["t1"] = "Trainee" } });
        var (_, client) = await _host.LoggedInV1("trainee-1");
        _host.PlayerSettings.SetString("SelectedTenantId", "t1");

        var profile = await client.UserProfile.GetUserProfile();
        var response = await client.RoomContainers.Create(new CreateRoomContainerRequest("Workshop", "1.2.0") { ScenarioIds = new List<string>() });

        Assert.Equal(UserRole.Trainee, profile.Data!.TenantRoles["t1"]);
        Assert.False(response.Succeeded);
        // The refusal keeps both the HTTP status and the cloud error code from the response body.
        // ThrowOnInvalidResponse carries the same code in CloudErrorCodeException.
        Assert.Equal(403, response.StatusCode);
        Assert.Equal("bridge-009-insufficientuserrole", response.CloudErrorCode);
        var thrown = Assert.Throws<CloudErrorCodeException>(() => response.ThrowOnInvalidResponse());
        Assert.Equal("bridge-009-insufficientuserrole", thrown.CloudErrorCode);
    }
}
