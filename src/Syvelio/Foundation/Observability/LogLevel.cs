/*
 * Log severities numbered 1 to 4; default(LogLevel) is 0, which matches no named level.
 */
namespace Syvelio.Foundation.Observability;

public enum LogLevel {
    Debug = 1,
    Info = 2,
    Warning = 3,
    Error = 4
}
