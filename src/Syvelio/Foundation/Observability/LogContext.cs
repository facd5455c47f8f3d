/*
 * Where a log entry comes from; None is zero and is the default.
 */
namespace Syvelio.Foundation.Observability;

public enum LogContext {
    None,
    Client,
    Server,
    Editor
}
