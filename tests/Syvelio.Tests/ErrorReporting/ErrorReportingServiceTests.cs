/*
 * Checks that the error reporting service posts an exception to the URL of the current deployment
 * environment, and that nothing is sent where that URL is empty. The post carries that
 * environment's bearer token and a JSON body with the message, app name, version, environment and
 * run id. Each test opens an HTTP listener on a free loopback port and points the settings at it.
 * It then waits for a request, or for a timeout when none should come.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Syvelio.ErrorReporting;
using Syvelio.Settings.App;
using Syvelio.Tests.App;
using Syvelio.Utilities;
using Xunit;

namespace Syvelio.Tests.ErrorReporting;

public class ErrorReportingServiceTests
{
    /// <summary>
    /// Each DeploymentEnvVar holds three values. The tests expect Production to take the third
    /// ("prod-token" in the header). With an empty middle URL, Staging and Unknown send nothing.
    /// </summary>
    private class Settings : IErrorReportingSettings
    {
        public DeploymentEnvVar<string> ErrorPushUrl { get; init; }
        public DeploymentEnvVar<string> ApiToken { get; init; } = new("dev-token", "", "prod-token");
    }

    private class Platform : IPlatformSettings
    {
        public DeploymentEnv DeploymentEnv { get; init; }
        public bool EnableLan => false;
        public bool EnableOfflineMode => false;
        public bool EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalid => false;
        public string MulticastAddress => "";
        public int DiscoveryPort => 0;
    }

    /// <summary>
    /// Binding a TcpListener to port 0 lets the OS pick a free port. It is stopped at once so
    /// HttpListener can take that port. The prefix must end in '/' for HttpListener to accept it.
    /// </summary>
    private static (HttpListener Listener, string Url) Listen()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var url = $"http://127.0.0.1:{port}/errors/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        return (listener, url);
    }

    [Fact]
    public async Task ErrorsArePostedWithTheTokenOfTheEnvironment()
    {
        var (listener, url) = Listen();
        using var _ = listener;
        var settings = new Settings { ErrorPushUrl = new(url, "", url) };
        using var service = new ErrorReportingService(settings, new Platform { DeploymentEnv = DeploymentEnv.Production },
            new TestPlatformInfo(), "run-1");

        // The receive is started before the push, so a post that arrives at once is not missed.
        var received = listener.GetContextAsync();
        service.PushException(new InvalidOperationException("boom"));
        // WaitAsync limits the wait to 10 seconds, so a service that never posts fails the test
        // rather than hanging it.
        var context = await received.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal("POST", context.Request.HttpMethod);
        Assert.Equal("Bearer prod-token", context.Request.Headers["Authorization"]);
        var body = JsonNode.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync())!;
        Assert.Contains("System.InvalidOperationException: boom", body["message"]!.GetValue<string>());
        Assert.Equal(("My App_v2", "1.2.0", "Production", "run-1"), (body["appName"]!.GetValue<string>(),
            body["appVersion"]!.GetValue<string>(), body["environment"]!.GetValue<string>(), body["appRunId"]!.GetValue<string>()));
        // Closing the response lets the service's pending request complete.
        context.Response.Close();
    }

    [Fact]
    public async Task NothingIsSentWhereTheEnvironmentHasNoUrl()
    {
        var (listener, url) = Listen();
        using var _ = listener;
        var settings = new Settings { ErrorPushUrl = new(url, "", url) };
        var received = listener.GetContextAsync();

        using var staging = new ErrorReportingService(settings, new Platform { DeploymentEnv = DeploymentEnv.Staging }, new TestPlatformInfo(), "r");
        using var unknown = new ErrorReportingService(settings, new Platform { DeploymentEnv = DeploymentEnv.Unknown }, new TestPlatformInfo(), "r");
        staging.PushError("ignored");
        unknown.PushError("ignored");

        // This passes only if no request arrives within 500 ms, so that WhenAny returns the delay
        // task and not the pending receive.
        Assert.NotSame(received, await Task.WhenAny(received, Task.Delay(500)));
    }
}
