/*
 * Sends a session activity entry to the cloud every 15 seconds while the local player is in an
 * online session. Join and leave events from the player info service start and stop the posting
 * loop. The loop reads the session details and the generated analytics id from fields.
 * StopSessionLogging clears those fields together with the cancellation source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Models.Base;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;

namespace Syvelio.Cloud;

public class ActivityLogService : IActivityLogService
{
    /// <summary>
    /// The wait starts after each post completes, so the real period is this value plus the request
    /// time.
    /// </summary>
    private const int SessionLogIntervalSeconds = 15;

    private readonly ICloudClient _cloudClient;
    private readonly ILocalPlayerInfoService _localPlayerInfoService;
    private CancellationTokenSource _cancellationTokenSource;
    private SessionModeOnline _localPlayerSessionInfo;
    private Guid? _analyticsSessionId;

    public ActivityLogService(ICloudClient cloudClient, ILocalPlayerInfoService localPlayerInfoService)
    {
        _cloudClient = cloudClient;
        _localPlayerInfoService = localPlayerInfoService;
        _localPlayerInfoService.OnLocalPlayerJoinSession += StartSessionLogging;
        _localPlayerInfoService.OnLocalPlayerLeaveSession += StopSessionLogging;
    }

    private void StartSessionLogging(SessionMode sessionInfo)
    {
        // A join while a loop is still running cancels that loop's token and resets the fields
        // before the new session's values are set.
        if (_cancellationTokenSource != null)
        {
            StopSessionLogging();
        }

        // A session that is not online only ends any previous logging and starts no new loop.
        if (sessionInfo is not SessionModeOnline localPlayerSessionInfo)
        {
            return;
        }

        _cancellationTokenSource = new CancellationTokenSource();
        _localPlayerSessionInfo = localPlayerSessionInfo;
        // A new id on every join lets entries from two visits to the same room be told apart.
        _analyticsSessionId = Guid.NewGuid();

        StartLoggingTask();
    }

    private async Task StartLoggingTask()
    {
        // The token of this loop's own session, so a stop ends this loop even when a new session
        // has started another one meanwhile.
        var cancellationToken = _cancellationTokenSource.Token;
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await LogPlayerSession();
            }
            catch (Exception e)
            {
                Log.Write($"Failed to log player session: {e.Message}", LogLevel.Info);
            }
            await Task.Delay(TimeSpan.FromSeconds(SessionLogIntervalSeconds), cancellationToken);
        }
    }

    private void StopSessionLogging()
    {
        _analyticsSessionId = null;
        _localPlayerSessionInfo = null;
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
    }

    private async Task LogPlayerSession()
    {
        // With no scenario there is nothing to report, so logging stops from inside the loop;
        // cancelling the token ends the loop at its next delay.
        if (_localPlayerSessionInfo?.Scenario == null)
        {
            Log.Write("Stopping analytics logging, scenario is null", LogLevel.Info);
            StopSessionLogging();
            return;
        }

        // The identifier joins the room id and the analytics id with a comma; for example, room 42
        // gives "42,<guid>".
        var logEntry = new ActivityLogPostRequest(ActivityLog.ActivityType.Session,
            $"{_localPlayerSessionInfo.RoomId},{_analyticsSessionId}",
            _localPlayerSessionInfo.RoomName, _localPlayerSessionInfo.Scenario.Id,
            _localPlayerSessionInfo.Scenario.CourseId);
        await _cloudClient.ActivityLogs.Create(logEntry);
    }
}
