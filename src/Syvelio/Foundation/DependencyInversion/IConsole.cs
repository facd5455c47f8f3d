/*
 * Console output abstraction with rich print, warning and error channels.
 */
namespace Syvelio.Foundation.DependencyInversion;

public interface IConsole {
    void PrintRich(string message);
    void PushWarning(string message);
    void PushError(string message);
}
