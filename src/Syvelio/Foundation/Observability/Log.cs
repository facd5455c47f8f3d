using System.Collections.Generic;
using Syvelio.Foundation.DependencyInversion;

namespace Syvelio.Foundation.Observability;

/// <summary>
/// The app's log. Messages go to <see cref="Console"/>, so code does not write to the engine console directly.
/// </summary>
public static class Log
{
    private static readonly HashSet<string> WrittenOnce = new();

    /// <summary>
    /// Where messages are written; the engine console by default.
    /// </summary>
    public static IConsole Console { get; set; } = new GodotConsole();

    /// <summary>
    /// Raised for messages written with shouldDisplayPopup, for the UI to show them.
    /// </summary>
    public static event System.Action<string, LogLevel>? OnPopupRequested;

    /// <summary>
    /// Warnings and errors are pushed as such, so they always reach the engine log; with onlyOnce a
    /// message text is written the first time only.
    /// </summary>
    public static void Write(string message, LogLevel level = LogLevel.Info, LogContext context = LogContext.None,
        bool toGodotLog = false, bool shouldDisplayPopup = false, bool onlyOnce = false)
    {
        if (onlyOnce)
        {
            lock (WrittenOnce)
            {
                if (!WrittenOnce.Add(message))
                    return;
            }
        }

        var text = context == LogContext.None ? message : $"[{context}] {message}";
        switch (level)
        {
            case LogLevel.Error:
                Console.PushError(text);
                break;
            case LogLevel.Warning:
                Console.PushWarning(text);
                break;
            default:
                Console.PrintRich(level == LogLevel.Debug ? $"[color=gray]{text}[/color]" : text);
                break;
        }

        if (shouldDisplayPopup)
            OnPopupRequested?.Invoke(message, level);
    }
}
