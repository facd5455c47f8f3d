/*
 * Error reporting settings: a push URL and an API token, each a string deployment environment
 * variable.
 */
using Syvelio.Utilities;

namespace Syvelio.ErrorReporting;

public interface IErrorReportingSettings {
    DeploymentEnvVar<string> ErrorPushUrl { get; }
    DeploymentEnvVar<string> ApiToken { get; }
}
