/*
 * Lets a session mode expose its language as a string.
 */
namespace Syvelio.Foundation;

public interface ISessionModeWithLanguage {
    string Language { get; }
}
