using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Syvelio.Foundation.DependencyInversion;
using Syvelio.Foundation.Observability;

namespace Syvelio.Tests;

/// <summary>
/// Keeps log lines in memory: no engine runs in the tests, so the log must not reach GD.
/// </summary>
public class RecordingConsole : IConsole
{
    public static readonly RecordingConsole Instance = new();
    public readonly List<string> Lines = new();

    [ModuleInitializer]
    internal static void UseForLog() => Log.Console = Instance;

    public void PrintRich(string message) { lock (Lines) Lines.Add("info: " + message); }
    public void PushWarning(string message) { lock (Lines) Lines.Add("warning: " + message); }
    public void PushError(string message) { lock (Lines) Lines.Add("error: " + message); }
}
