/*
 * Builds what the cloud tests need: in-memory settings and player-settings implementations, and
 * CloudTestHost. CloudTestHost runs a CloudServerStandIn on a local port and wires the v1 (browser
 * login) or v2 (device login) authentication and API clients to it. InitializeAsync must run
 * before any build method, because it creates PlayerInfo and starts the server. Every client built
 * from one host shares the same PlayerSettings, so credentials saved by one login are what a later
 * client's TryLoginWithSavedCredentials reads. WaitFor and Find let tests poll the server's
 * collections for records posted in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Syvelio.Cloud;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Networking;
using Syvelio.Foundation;
using Syvelio.Multiplayer.Agones;
using Syvelio.Session;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.Stubs.CloudServer;
using Syvelio.Tests.App;
using Syvelio.Utilities;
using Xunit;

namespace Syvelio.Tests.Cloud;

/// <summary>
/// The cloud settings the program reads from ProjectSettings, as plain values pointing at the stand-in.
/// </summary>
public class TestCloudSettings : ICloudSettings
{
    public DeploymentEnvVar<string> EnvironmentName { get; init; } = new("dev", "stage", "");
    public string CustomerIdentifier { get; init; } = "app";
    public string ApiHostname { get; init; } = "api.platform.example";
    public string ApiVersion { get; init; } = "v2";
    public string EngineProjectId { get; init; } = "godot-engine";
    public bool UseLegacyPlayFabHosting { get; init; }
    public string PlayFabBuildId { get; init; } = "";
    public string PlayFabTitleId { get; init; } = "";
    /// <summary>
    /// Settings() fills this with Server.Url. The tests expect URLs such as the activation URL to
    /// be built on it.
    /// </summary>
    public string OverriddenCloudUrl { get; init; } = "";
    public bool UseDeviceLoginFlow { get; init; }
    public bool UseMoodle { get; init; }
    public string LoginHostname { get; init; } = "login.platform.example";
    public DeploymentEnvVar<string> OidcClientId { get; init; } = new("client", "client", "client");
    public string OidcScopes { get; init; } = "openid";
    public string OidcDeviceCodeGrantType { get; init; } = "urn:ietf:params:oauth:grant-type:device_code";
    public string OidcRefreshTokenGrantType { get; init; } = "refresh_token";
    public string OidcDeviceCodeRoute { get; init; } = "oauth/device/code";
    public string OidcCodeActivationRoute { get; init; } = "activate";
    public string OidcTokenRoute { get; init; } = "oauth/token";
}

public class TestPlatformSettings : IPlatformSettings
{
    public DeploymentEnv DeploymentEnv => DeploymentEnv.Production;
    public bool EnableLan => false;
    public bool EnableOfflineMode => false;
    public bool EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalid => false;
    public string MulticastAddress => "";
    public int DiscoveryPort => 0;
}

/// <summary>
/// Player settings kept in memory, objects as JSON like the program's settings service.
/// </summary>
public class MemoryPlayerSettings : ILocalPlayerSettingsService
{
    /// <summary>
    /// Public so tests can inspect or seed stored values directly.
    /// </summary>
    public readonly Dictionary<string, string> Values = new();
    public void SetString(string key, string value) => Values[key] = value;
    /// <summary>
    /// Uses the dictionary indexer, so a missing key throws KeyNotFoundException instead of
    /// returning a default.
    /// </summary>
    public string GetString(string key) => Values[key];
    public bool HasKey(string key) => Values.ContainsKey(key);
    public void DeleteKey(string key) => Values.Remove(key);
    /// <summary>
    /// Stores JSON with default System.Text.Json options. GetObject therefore returns a new
    /// instance, and a test that edits it must call SetObject again to keep the change.
    /// </summary>
    public void SetObject<T>(string key, T value) => Values[key] = JsonSerializer.Serialize(value);
    public T GetObject<T>(string key) => JsonSerializer.Deserialize<T>(Values[key])!;
    /// <summary>
    /// Change subscriptions are accepted but handlers are never called.
    /// </summary>
    public void Subscribe<T>(string key, Action changedHandler) { }
    public void Unsubscribe<T>(string key, Action changedHandler) { }
}

/// <summary>
/// The stand-in server on 127.0.0.1 (port 0) and the cloud stack built as ServiceLocatorInitializer
/// builds it for one login mode.
/// </summary>
public sealed class CloudTestHost : IAsyncLifetime
{
    public CloudServerStandIn Server { get; } = new() { ServerStartMilliseconds = 300 };
    public MemoryPlayerSettings PlayerSettings { get; } = new();
    /// <summary>
    /// Stays null until InitializeAsync creates it over PlayerSettings.
    /// </summary>
    public LocalPlayerInfoService PlayerInfo { get; private set; } = null!;

    public Task InitializeAsync()
    {
        PlayerInfo = new LocalPlayerInfoService(PlayerSettings);
        return Server.StartAsync();
    }

    public async Task DisposeAsync() => await Server.DisposeAsync();

    /// <summary>
    /// deviceLogin selects the v2 device flow and false selects the v1 browser flow.
    /// OverriddenCloudUrl points every request at this host's server.
    /// </summary>
    public TestCloudSettings Settings(bool deviceLogin, bool useMoodle = false) =>
        new() { OverriddenCloudUrl = Server.Url, UseDeviceLoginFlow = deviceLogin, UseMoodle = useMoodle };

    /// <summary>SessionService as ServiceLocatorInitializer builds it.</summary>
    public SessionService Sessions(CloudClient client, ILocalPlayerInfoService? player = null)
    {
        var info = new TestPlatformInfo();
        // A client whose Device API is set is taken as the device-login case, so the session
        // service gets the same login mode as the client. The player defaults to the host's
        // PlayerInfo.
        return new SessionService(client, Settings(client.Device != null), info, player ?? PlayerInfo,
            new AgonesGameServerSdkService(info), new List<ScenarioInfo>());
    }

    /// <summary>v1: browser login (CloudCredentials, bearer id token).</summary>
    public (Syvelio.Cloud.Auth.CloudAuthentication Auth, CloudClient Client) BuildV1()
    {
        var settings = Settings(false);
        // Each build gets its own HttpClient.
        var http = new HttpClientWrapper(new HttpClient());
        // The v1 authentication also receives PlayerInfo, which is where a login's full name
        // lands. The v2 authentication does not receive it.
        var auth = new Syvelio.Cloud.Auth.CloudAuthentication(new TestPlatformSettings(), settings, PlayerSettings, http, PlayerInfo);
        var api = new Syvelio.Cloud.Networking.CloudApiClient(auth, new TestPlatformSettings(), settings, PlayerSettings, http);
        return (auth, new CloudClient(settings, api));
    }

    /// <summary>v2: device login (DeviceCredentials, X-Access-Token).</summary>
    public (Syvelio.CloudV2.Auth.CloudAuthentication Auth, CloudClient Client) BuildV2(bool useMoodle = false)
    {
        var settings = Settings(true, useMoodle);
        var http = new HttpClientWrapper(new HttpClient());
        var auth = new Syvelio.CloudV2.Auth.CloudAuthentication(new TestPlatformSettings(), settings, PlayerSettings, http);
        var api = new Syvelio.CloudV2.Networking.CloudApiClient(auth, new TestPlatformSettings(), settings, PlayerSettings, http);
        return (auth, new CloudClient(settings, api));
    }

    /// <summary>Logs v1 in as the program does at start: from credentials saved by an earlier login.</summary>
    public async Task<(Syvelio.Cloud.Auth.CloudAuthentication Auth, CloudClient Client)> LoggedInV1(string subject = "user-1")
    {
        // Seeds the saved login under the key both login versions read. The id token is built by
        // CloudServerStandIn.IdToken for the given subject and is valid for an hour, with a
        // matching stored expiry.
        PlayerSettings.SetObject("SyvelioCloudCredentials", new CloudCredentials
        {
            FullName = "Ada Example",
            IdToken = CloudServerStandIn.IdToken(subject, "Ada Example", DateTimeOffset.UtcNow.AddHours(1)),
            RefreshToken = "refresh",
            ExpiresOnString = DateTime.UtcNow.AddHours(1).ToString("o")
        });
        var v1 = BuildV1();
        // A failed resume fails the calling test here, so callers can assume a logged-in client.
        Assert.True(await v1.Auth.TryLoginWithSavedCredentials(default));
        return v1;
    }

    /// <summary>Logs v2 in with a device the stand-in has enrolled, the way a saved device login resumes.</summary>
    public async Task<(Syvelio.CloudV2.Auth.CloudAuthentication Auth, CloudClient Client)> LoggedInV2(bool useMoodle = false, string externalId = "learner-7")
    {
        // A fresh random access token per call keeps devices distinct. organizationId "t1" matches
        // the tenant id the tests select.
        var device = Server.Add("devices", new JsonObject
        {
            ["accessToken"] = Guid.NewGuid().ToString("N"),
            ["name"] = "Headset",
            ["organizationId"] = "t1",
            ["organizationName"] = "Org",
            ["playerName"] = "Ada",
            ["playerExternalId"] = externalId
        });
        // Only the access token is saved; TryLoginWithSavedCredentials resumes from it.
        PlayerSettings.SetObject("SyvelioCloudCredentials", new Syvelio.CloudV2.Auth.DeviceCredentials { AccessToken = device["accessToken"]!.GetValue<string>() });
        var v2 = BuildV2(useMoodle);
        Assert.True(await v2.Auth.TryLoginWithSavedCredentials(default));
        return v2;
    }

    /// <summary>
    /// Probes every 50 ms until the probe returns non-null. With the default 8000 ms that is at
    /// most 160 probes, after which it throws TimeoutException. Delays are counted but probe time
    /// is not, so the real wait can be longer. T must be a reference type, so callers wrap yes/no
    /// conditions in a string.
    /// </summary>
    public static async Task<T> WaitFor<T>(Func<T?> probe, int timeoutMs = 8000) where T : class
    {
        for (var waited = 0; waited < timeoutMs; waited += 50)
        {
            if (probe() is { } found) return found;
            await Task.Delay(50);
        }
        throw new TimeoutException("Condition not reached");
    }

    /// <summary>
    /// Returns the first record of the collection that matches, or null if none does.
    /// </summary>
    public JsonObject? Find(string collection, Func<JsonObject, bool> match) => Server.Items(collection).FirstOrDefault(match);
}
