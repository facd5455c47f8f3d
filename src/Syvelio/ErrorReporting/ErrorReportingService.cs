using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;
using Syvelio.Settings.App;
using Syvelio.Utilities;

namespace Syvelio.ErrorReporting;

/// <summary>
/// Posts each error as JSON to the push URL of the deployment environment, with the API token as
/// bearer token. Sends nothing when no URL is set for the environment (or it is unknown). Posting
/// runs in the background; a failed post is logged as a warning only, since errors logged here
/// would come back through the engine logger.
/// </summary>
public class ErrorReportingService : IErrorReportingService, IDisposable
{
    private readonly HttpClient _httpClient = new();
    private readonly CancellationTokenSource _cancellation = new();
    private readonly string _pushUrl;
    private readonly string _apiToken;
    private readonly DeploymentEnv _deploymentEnv;
    private readonly IPlatformInfo _platformInfo;
    private readonly string _appRunId;

    public ErrorReportingService(IErrorReportingSettings settings, IPlatformSettings platformSettings,
        IPlatformInfo platformInfo, string appRunId)
    {
        _deploymentEnv = platformSettings.DeploymentEnv;
        var known = _deploymentEnv != DeploymentEnv.Unknown;
        _pushUrl = known ? settings.ErrorPushUrl.GetFor(_deploymentEnv) ?? "" : "";
        _apiToken = known ? settings.ApiToken.GetFor(_deploymentEnv) ?? "" : "";
        _platformInfo = platformInfo;
        _appRunId = appRunId;
    }

    public void PushException(Exception error) => PushError(error.ToString());

    public void PushError(string message)
    {
        if (string.IsNullOrEmpty(_pushUrl) || _cancellation.IsCancellationRequested)
            return;

        _ = Post(message);
    }

    private async Task Post(string message)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _pushUrl);
            request.Content = JsonContent.Create(new
            {
                message,
                appName = _platformInfo.AppName,
                appVersion = _platformInfo.AppVersion,
                environment = _deploymentEnv.ToString(),
                appRunId = _appRunId,
                occurredAt = DateTimeOffset.UtcNow
            });
            if (!string.IsNullOrEmpty(_apiToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _apiToken);

            using var response = await _httpClient.SendAsync(request, _cancellation.Token);
            if (!response.IsSuccessStatusCode)
                Log.Write($"Error reporting: the endpoint answered {(int)response.StatusCode}.", LogLevel.Warning);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            Log.Write($"Error reporting: failed to send an error: {e.Message}", LogLevel.Warning);
        }
    }

    public void Dispose()
    {
        _cancellation.Cancel();
        _httpClient.Dispose();
        _cancellation.Dispose();
    }
}
