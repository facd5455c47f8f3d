using Godot;

namespace Syvelio.Foundation.DependencyInversion;

/// <summary>
/// Writes log messages to the engine console.
/// </summary>
public class GodotConsole : IConsole
{
    public void PrintRich(string message) => GD.PrintRich(message);
    public void PushWarning(string message) => GD.PushWarning(message);
    public void PushError(string message) => GD.PushError(message);
}
