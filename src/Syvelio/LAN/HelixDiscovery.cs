using Godot;
using System;
using System.Net.Sockets;
using System.Text.Json;
using FileAccess = Godot.FileAccess;

namespace Syvelio.LAN;

/// <summary>
/// Tracks one announced session with the sender's address; LastMs records when it was last heard,
/// so stale entries can be dropped by comparing against the current time.
/// </summary>
public record SeenLanServer
{
    public required DiscoveryPayload Data { get; init; }
    public required UInt64 LastMs { get; init; }
    public required string SenderIp { get; init; }
}

/// <summary>
/// Contiene le informazioni di un server host passato dalla rete
/// </summary>
/// <param name="SessionTitle">Titolo della sessione</param>
/// <param name="Port">Porta di ascolto</param>
/// <param name="ScenarioPath">File path dello scenario in esecuzione</param>
public record DiscoveryPayload
{
    public required string SessionTitle { get; init; } // Il nome sessione
    /// <summary>
    /// Defaults to 24567 when the payload omits a port.
    /// </summary>
    public int Port { get; init; } = 24567;
    public required string ScenarioPath { get; init; }
    public required DateTime CreatedAt { get; init; }
    public required int PlayerCount { get; init; }
}
