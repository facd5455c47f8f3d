using Godot;
using Syvelio.Foundation.Observability;

namespace Syvelio.Authoring.Actions.Debug;

[GlobalClass]
public partial class LogAction : SyvelioAction
{
    /// <summary>
    /// Log message output.
    /// </summary>
    [Export] private string _message = "Hello world!";
    /// <summary>
    /// Severity of the log message.
    /// </summary>
    [Export] private LogLevel _logLevel = LogLevel.Debug;

    public override void Perform()
    {
        // This writes the message unchanged at the exported severity, with no log context.
        Log.Write(_message, _logLevel, LogContext.None, true);
    }
}
