using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syvelio.Cloud.Models;
using Syvelio.Foundation.Observability;
using Syvelio.Multiplayer;

namespace Syvelio.Foundation;

/// <summary>
/// What the command line asks of this launch. The app passes OS.GetCmdlineArgs() followed by
/// OS.GetCmdlineUserArgs() (the arguments after "--"). Flags:
/// <code>
/// --ports &lt;game_port&gt; &lt;cross_room_port&gt;    server ports
/// --hosted                                   run under the game-server SDK (ports "game" and "crossroom" from it)
/// --join &lt;scene&gt; &lt;host:port&gt; [&lt;host:port&gt;]  join a game server directly (and its cross-room server)
/// --player-id &lt;id&gt;  --role &lt;UserRole&gt;        identity for --join
/// --breakout-room &lt;name&gt; &lt;host:port&gt;         server of a breakout room for --join (repeatable)
/// --local &lt;scene&gt;                            start a local single-player session
/// --join-code &lt;code&gt;                         join an online session by its join code
/// --scenario &lt;uid&gt;                           join an online session of this scenario
/// --no-microphone                            start with the microphone off
/// </code>
/// </summary>
public class AppLaunchContext : IAppLaunchContext
{
    public const string GamePortName = "game";
    public const string CrossRoomPortName = "crossroom";

    private readonly IReadOnlyList<string> _args;
    private readonly IGameServerSdkService _gameServerSdk;

    public AppLaunchContext(IReadOnlyList<string> args, IGameServerSdkService gameServerSdk)
    {
        _args = args;
        _gameServerSdk = gameServerSdk;
    }

    public bool GetServerPorts(out int gamePort, out int crossRoomPort)
    {
        gamePort = crossRoomPort = 0;

        var ports = GetValues("--ports", 2);
        if (ports != null)
        {
            if (int.TryParse(ports[0], out gamePort) && int.TryParse(ports[1], out crossRoomPort))
                return true;

            Log.Write($"Ignoring --ports {ports[0]} {ports[1]}: not port numbers.", LogLevel.Warning);
            gamePort = crossRoomPort = 0;
        }

        if (!IsUsingGameServerSdk())
            return false;

        gamePort = _gameServerSdk.GetServerPort(GamePortName);
        crossRoomPort = _gameServerSdk.GetServerPort(CrossRoomPortName);
        return true;
    }

    public bool IsUsingGameServerSdk() => _args.Contains("--hosted");

    public bool ShouldImmediatelyJoinSession(
        out string scenarioScenePath, out ServerInfo gameServer, out ServerInfo? crossRoomServer,
        out string playerId, out UserRole userRole)
    {
        playerId = GetValues("--player-id", 1)?[0] ?? "";
        userRole = Enum.TryParse(GetValues("--role", 1)?[0], true, out UserRole role) ? role : UserRole.Unknown;
        scenarioScenePath = "";
        gameServer = null!;
        crossRoomServer = null;

        var index = IndexOf("--join");
        if (index < 0 || index + 2 >= _args.Count || !TryParseServer(_args[index + 2], out var server))
            return false;

        scenarioScenePath = _args[index + 1];
        gameServer = server;
        if (index + 3 < _args.Count && TryParseServer(_args[index + 3], out var crossRoom))
            crossRoomServer = crossRoom;

        return true;
    }

    public bool ShouldImmediatelyJoinLocalSession(out string scenarioScenePath)
    {
        scenarioScenePath = GetValues("--local", 1)?[0] ?? "";
        return scenarioScenePath != "";
    }

    public bool IsMicrophoneForceDisabled() => _args.Contains("--no-microphone");

    public bool ShouldImmediatelyJoinSessionViaJoinCode([NotNullWhen(true)] out string? joinCode)
    {
        joinCode = GetValues("--join-code", 1)?[0];
        return joinCode != null;
    }

    public bool ShouldJoinOnlineSession([NotNullWhen(true)] out string? scenarioUid)
    {
        scenarioUid = GetValues("--scenario", 1)?[0];
        return scenarioUid != null;
    }

    public IDictionary<string, ServerInfo> GetBreakoutRooms()
    {
        var rooms = new Dictionary<string, ServerInfo>();
        for (var i = 0; i + 2 < _args.Count; i++)
        {
            if (_args[i] == "--breakout-room" && TryParseServer(_args[i + 2], out var server))
                rooms[_args[i + 1]] = server;
        }

        return rooms;
    }

    private int IndexOf(string flag)
    {
        for (var i = 0; i < _args.Count; i++)
        {
            if (_args[i] == flag)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// The count values after the flag, or null when the flag is absent or has fewer values.
    /// </summary>
    private string[]? GetValues(string flag, int count)
    {
        var index = IndexOf(flag);
        if (index < 0 || index + count >= _args.Count)
            return null;

        return _args.Skip(index + 1).Take(count).ToArray();
    }

    /// <summary>
    /// Parses "host:port"; the last colon separates the port.
    /// </summary>
    private static bool TryParseServer(string text, [NotNullWhen(true)] out ServerInfo? server)
    {
        server = null;
        var colon = text.LastIndexOf(':');
        if (colon <= 0 || !int.TryParse(text[(colon + 1)..], out var port))
            return false;

        server = new ServerInfo(text[..colon], port);
        return true;
    }
}
