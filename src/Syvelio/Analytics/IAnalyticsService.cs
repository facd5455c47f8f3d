/*
 * Contract for sending one named, typed player event with a properties string and a timestamp.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Syvelio.Analytics;

public interface IAnalyticsService
{
    Task PushPlayerEvent(string name, string eventType, string properties, DateTimeOffset occurredAt,
        CancellationToken cancellationToken);
}
