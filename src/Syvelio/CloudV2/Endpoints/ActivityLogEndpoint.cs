/*
 * Implements the activity log calls by building responses locally, without calling ApiClient or
 * sending any request. Create echoes the request back as a new log entry with a fresh id, and
 * GetPage always reports an empty page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Endpoints;
using Syvelio.Cloud.Networking;
using Syvelio.Cloud.Models;

namespace Syvelio.CloudV2.Endpoints;

public class ActivityLogEndpoint : CloudEndpoint, IActivityLogEndpoint
{
    public ActivityLogEndpoint(ICloudApiClient apiClient)
        : base(apiClient, "activitylogs")
    {
    }

    /// <summary>
    /// The returned entry copies every request field unchanged and gets a new Guid string as its
    /// Id. A null request throws NullReferenceException on the first field access. The cancellation
    /// token is not observed.
    /// </summary>
    public async Task<CloudApiClientResponse<ActivityLogResponse>> Create(ActivityLogPostRequest request,
        CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
        return new CloudApiClientResponse<ActivityLogResponse>
        {
            Succeeded = true,
            Data = new ActivityLogResponse
            {
                Id = Guid.NewGuid().ToString(),
                CourseId = request.CourseId,
                ScenarioId = request.ScenarioId,
                Data = request.Data,
                Description = request.Description,
                SequenceId = request.SequenceId,
                SessionName = request.SessionName,
                Type = request.Type
            }
        };
    }

    /// <summary>
    /// pageSize, continueToken and the token are ignored. Every call succeeds with Count 0 and an
    /// empty item list.
    /// </summary>
    public async Task<CloudApiClientResponse<CloudApiPage<ActivityLogResponse>>> GetPage(int pageSize,
        string continueToken = null, CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
        return new CloudApiClientResponse<CloudApiPage<ActivityLogResponse>>
        {
            Succeeded = true,
            Data = new CloudApiPage<ActivityLogResponse>
            {
                Count = 0,
                Items = new List<ActivityLogResponse>()
            }
        };
    }
}
