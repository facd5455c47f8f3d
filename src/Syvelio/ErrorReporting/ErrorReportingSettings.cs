using Syvelio.Utilities;

namespace Syvelio.ErrorReporting;

/// <summary>
/// Reads the error-reporting endpoint and token per deployment environment from project settings
/// (syvelio/error_reporting/push_url/{dev,stage,prod}, syvelio/error_reporting/api_token/{dev,stage,prod}).
/// Empty by default: with no URL set, nothing is sent.
/// </summary>
public class ErrorReportingSettings : IErrorReportingSettings
{
    public ErrorReportingSettings()
    {
        ErrorPushUrl = Load("push_url");
        ApiToken = Load("api_token");
    }

    public DeploymentEnvVar<string> ErrorPushUrl { get; }
    public DeploymentEnvVar<string> ApiToken { get; }

    private static DeploymentEnvVar<string> Load(string name) => new(
        SettingsUtils.GetString($"syvelio/error_reporting/{name}/dev", ""),
        SettingsUtils.GetString($"syvelio/error_reporting/{name}/stage", ""),
        SettingsUtils.GetString($"syvelio/error_reporting/{name}/prod", ""));
}
