using System;
using System.Runtime.InteropServices;
using Godot;
using Godot.Collections;
using Godot.Bridge;
using Godot.NativeInterop;
using Syvelio.ErrorReporting;

namespace Syvelio.Foundation.Observability;

public partial class SyvelioEngineLogger : Logger
{
    // Create and maaintain our own instance of the engine logger to be decoupled from ILogger, and for per thread logging.

    // Warnings are ignored.
    // The reporting boolean is for recursion protection.
    // We want to record Errors, but only once. Exceptions (when allocated) re-ask for value, which in turn will throw an exception etc.
    [ThreadStatic]
    private static bool _reporting;
    /// <summary>
    /// Always set by the usable constructor; the parameterless one throws.
    /// </summary>
    private readonly IErrorReportingService? _errorReporting;

    /// <summary>
    /// The engine may need a parameterless constructor, but this logger cannot work without error
    /// reporting, so it throws.
    /// </summary>
    public SyvelioEngineLogger() 
    {
        throw new InvalidOleVariantTypeException($"{nameof(SyvelioEngineLogger)} must be constructed with an {nameof(IErrorReportingService)}");
    }

    public SyvelioEngineLogger(IErrorReportingService errorReporting)
    {
        _errorReporting = errorReporting;
    }
    
    /// <param name="function">The method logging the error</param>
    /// <param name="file">The file containing the method logging the error</param>
    /// <param name="line">The line containing the method logging the error</param>
    /// <param name="code">The code that triggered the error, if applicable</param>
    /// <param name="rationale">The reason for the error, if applicable</param>
    /// <param name="editorNotify">Whether this error should notify the editor</param>
    /// <param name="errorType"><see cref="Godot.Logger.ErrorType"/></param>
    /// <param name="scriptBacktraces"><see cref="Godot.ScriptBacktrace"/></param>
    public override void _LogError(string function, string file, int line, string code, string rationale, bool editorNotify, int errorType, Array<ScriptBacktrace> scriptBacktraces)
    {
        // Warnings are dropped, and a call made while this thread is already reporting returns at
        // once to stop recursion.
        if (errorType == (int)Godot.Logger.ErrorType.Warning || _reporting)
        {
            return;
        }

        // The flag is per thread, so an error reported on one thread does not silence another
        // thread.
        _reporting = true;
        try
        {
            // The rationale is preferred; the code text is used only when no rationale is given.
            string error = string.IsNullOrEmpty(rationale) ? code : rationale;
            _errorReporting!.PushError($"[{errorType}] {error} ({function} at {file}:{line})");
        }
        finally
        {
            // Reset in finally so a throwing PushError does not leave reporting disabled on this
            // thread.
            _reporting = false;
        }
    }
}
