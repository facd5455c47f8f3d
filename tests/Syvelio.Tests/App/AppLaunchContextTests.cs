/*
 * Checks how AppLaunchContext turns a command-line argument array into start options: server
 * ports, the hosted flag, direct-join targets with player identity and breakout rooms, and the
 * other start flags. Each test builds a context from literal arguments and asserts on the out
 * values. TestPlatformInfo gives fixed platform facts (a Linux desktop that is headless only when
 * asked), which the cloud tests also use.
 */
using Syvelio.Cloud.Models;
using Syvelio.Foundation;
using Xunit;

namespace Syvelio.Tests.App;

/// <summary>
/// The platform facts PlatformInfo reads from the engine, as plain values.
/// </summary>
public class TestPlatformInfo : IPlatformInfo
{
    public bool IsEditor => false;
    public bool IsMovieMakerMode => false;
    public bool IsXrDevice => false;
    public bool IsDesktopDevice => true;
    public bool IsHeadless { get; init; }
    /// <summary>
    /// Derived from IsHeadless, which defaults to false, so a default instance reports a local
    /// player.
    /// </summary>
    public bool HasLocalPlayer => !IsHeadless;
    public PlatformDevice GetDevice() => PlatformDevice.Linux;
    public string AppVersion { get; init; } = "1.2.0";
    public string AppName { get; init; } = "My App_v2";
}

public class AppLaunchContextTests
{
    /// <summary>
    /// The second constructor argument is null, so these tests only exercise reading the argument
    /// list.
    /// </summary>
    private static AppLaunchContext Context(params string[] args) => new(args, null!);

    [Fact]
    public void PortsAreReadFromTheCommandLineAndAMalformedPortGivesNone()
    {
        Assert.True(Context("--headless", "--ports", "5555", "5556").GetServerPorts(out var game, out var crossRoom));
        Assert.Equal((5555, 5556), (game, crossRoom));

        // One malformed port fails the whole read and resets both outs to 0, even though "5555"
        // alone would parse.
        Assert.False(Context("--ports", "5555", "x5556").GetServerPorts(out game, out crossRoom));
        Assert.Equal((0, 0), (game, crossRoom));
        // "--ports" needs two values; one is not enough.
        Assert.False(Context("--ports", "5555").GetServerPorts(out _, out _));
        // The game-server SDK is used only when "--hosted" is present.
        Assert.False(Context().IsUsingGameServerSdk());
        Assert.True(Context("--hosted").IsUsingGameServerSdk());
    }

    [Fact]
    public void DirectJoinReadsScenarioServersIdentityAndBreakoutRooms()
    {
        // The second breakout room, "nohost", has no ":port", so only "Lab" survives. The
        // Assert.Single below depends on that.
        var context = Context("--join", "uid://scene", "127.0.0.5:5555", "127.0.0.5:5556", "--player-id", "p-1",
            "--role", "instructor", "--breakout-room", "Lab", "127.0.0.6:6000", "--breakout-room", "Bad", "nohost");

        Assert.True(context.ShouldImmediatelyJoinSession(out var scene, out var game, out var crossRoom, out var playerId, out var role));
        Assert.Equal("uid://scene", scene);
        Assert.Equal(new ServerInfo("127.0.0.5", 5555), game);
        Assert.Equal(new ServerInfo("127.0.0.5", 5556), crossRoom);
        Assert.Equal(("p-1", UserRole.Instructor), (playerId, role));
        Assert.Equal(new ServerInfo("127.0.0.6", 6000), Assert.Single(context.GetBreakoutRooms()).Value);

        // The cross-room server, player id and role are optional. When they are absent, the join
        // still succeeds and gives null, an empty string and UserRole.Unknown.
        Assert.True(Context("--join", "uid://scene", "host:1").ShouldImmediatelyJoinSession(out _, out _, out crossRoom, out playerId, out role));
        Assert.Equal((null, "", UserRole.Unknown), (crossRoom, playerId, role));
        // A server whose port is not a number makes the whole direct join fail.
        Assert.False(Context("--join", "uid://scene", "host:port").ShouldImmediatelyJoinSession(out _, out _, out _, out _, out _));
    }

    [Fact]
    public void OtherStartFlagsAreReadOnlyWhenGiven()
    {
        var context = Context("--local", "res://a.tscn", "--join-code", "1234", "--scenario", "s-1", "--no-microphone");
        Assert.True(context.ShouldImmediatelyJoinLocalSession(out var path));
        Assert.Equal("res://a.tscn", path);
        Assert.True(context.ShouldImmediatelyJoinSessionViaJoinCode(out var code));
        Assert.Equal("1234", code);
        Assert.True(context.ShouldJoinOnlineSession(out var scenario));
        Assert.Equal("s-1", scenario);
        Assert.True(context.IsMicrophoneForceDisabled());

        // A flag given without its value counts as not given, and every other option reads as
        // absent.
        var none = Context("--join-code");
        Assert.False(none.ShouldImmediatelyJoinLocalSession(out _));
        Assert.False(none.ShouldImmediatelyJoinSessionViaJoinCode(out _));
        Assert.False(none.ShouldJoinOnlineSession(out _));
        Assert.False(none.IsMicrophoneForceDisabled());
        Assert.Empty(none.GetBreakoutRooms());
    }
}
