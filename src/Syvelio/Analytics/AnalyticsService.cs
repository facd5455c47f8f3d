/*
 * Turns the local player joining an online session into an "EnterSession" analytics event, and
 * sends player events to the cloud analytics endpoint. The constructor subscribes to the player
 * info service's join event. The handler skips sessions that are not online and reads the device
 * details. It then builds a JSON body from the player id, room title and current UTC time and
 * passes it to PushPlayerEvent, which wraps it in a PlayerEventRequest. Failures in the handler
 * are logged, not rethrown.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;

namespace Syvelio.Analytics;

public class AnalyticsService : IAnalyticsService
{
    private readonly ICloudClient _cloudClient;
    private readonly ILocalPlayerInfoService _localPlayerInfoService;

    public AnalyticsService(
        ICloudClient cloudClient,
        ILocalPlayerInfoService localPlayerInfoService)
    {
        _cloudClient = cloudClient;
        _localPlayerInfoService = localPlayerInfoService;

        // Only joins raised after construction produce events, since this is where the handler is
        // attached.
        _localPlayerInfoService.OnLocalPlayerJoinSession += OnLocalPlayerJoinSession;
    }

    /// <summary>
    /// This handler is async void, so nothing awaits it; the try/catch below keeps push failures
    /// from escaping it.
    /// </summary>
    private async void OnLocalPlayerJoinSession(SessionMode sessionmode)
    {
        if (sessionmode is not SessionModeOnline online)
        {
            return;
        }

        // Without device details no event is sent and nothing is logged.
        if (_localPlayerInfoService.TryGetDeviceDetails(out var deviceDetails) && deviceDetails != null)
        {
            try
            {
                await PushPlayerEnterSession(deviceDetails.PlayerExternalId, online.RoomTitle, DateTime.UtcNow);
            }
            catch (Exception e)
            {
                Log.Write($"Failed to push EnterSession event: {e}", LogLevel.Error);
            }
        }
    }

    public async Task PushPlayerEvent(string name, string eventType, string properties, DateTimeOffset occurredAt,
        CancellationToken cancellationToken)
    {
        // With no analytics endpoint this throws before building the request; from the join
        // handler the exception ends up in the log.
        if (_cloudClient.Analytics == null)
        {
            throw new NullReferenceException("_cloudClient.Analytics is null");
        }

        var request = new PlayerEventRequest
        {
            Name = name,
            EventType = eventType,
            OccurredAt = occurredAt,
            Properties = properties
        };
        await _cloudClient.Analytics.PushPlayerEvent(request, cancellationToken);
    }

    private async Task PushPlayerEnterSession(string name, string sessionName, DateTimeOffset enterTime,
        CancellationToken cancellationToken = default)
    {
        var root = new { name = name, sessionName = sessionName, enterTime = enterTime };
        // The anonymous object's JSON text becomes the properties string, and enterTime also
        // serves as the event's occurredAt.
        string json = JsonSerializer.SerializeToDocument(root).RootElement.ToString();
        await PushPlayerEvent(name, "EnterSession", json, enterTime, cancellationToken);
    }
}
