/*
 * Defines the JSON shape of activity log entries: an abstract base holds the fields shared by the
 * posted request and the returned record, and the response adds a server id and creation time.
 */
using System;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Models
{
    public abstract class ActivityLog
    {
        /// <summary>
        /// With the serializer's default options, as WithJsonBody uses them, these values are
        /// written as numbers, so Session goes over the wire as 1; changing the assigned values
        /// changes the payload.
        /// </summary>
        public enum ActivityType
        {
            Other = 0,
            Session = 1,
            DocumentationSheet = 2
        }
        
        [JsonPropertyName("type")]
        public ActivityType Type { get; set; }

        [JsonPropertyName("sessionName")]
        public string? SessionName { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("scenarioId")]
        public string? ScenarioId { get; set; }
        
        [JsonPropertyName("courseId")]
        public string? CourseId { get; set; }

        [JsonPropertyName("sequenceId")]
        public string SequenceId { get; set; } = string.Empty;

        /// <summary>
        /// Declared as object, so when writing, the serializer uses the runtime type of whatever
        /// value is assigned.
        /// </summary>
        [JsonPropertyName("data")]
        public object? Data { get; set; }
    }

    public class ActivityLogPostRequest : ActivityLog
    {
        public ActivityLogPostRequest(ActivityType type, string sequenceId, string? sessionName = null, string? scenarioId = null, string? courseId = null, string? description =  null, object? data = null)
        {
            Type = type;
            SequenceId = sequenceId;
            SessionName = sessionName;
            ScenarioId = scenarioId;
            CourseId = courseId;
            Description = description;
            Data = data;
        }
    }

    public class ActivityLogResponse : ActivityLog, IIdentifiableCloudObject
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("createdAt")] 
        public DateTime CreatedAt { get; set; }
    }
}
