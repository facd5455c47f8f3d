/*
 * Contract for reporting errors either as an exception object or as a plain message.
 */
using System;

namespace Syvelio.ErrorReporting;

public interface IErrorReportingService {
    void PushException(Exception error);
    void PushError(string message);
}
