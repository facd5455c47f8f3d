/*
 * Body of the assignment-grade post, using camelCase JSON names. Grade defaults to 0 and every
 * string defaults to empty, so unset fields are sent as 0 or "".
 */
using System.Text.Json.Serialization;

namespace Syvelio.CloudV2.Models;

public class MoodleSendAssignmentGradeRequest
{
    [JsonPropertyName("grade")]
    public int Grade { get; init; }

    [JsonPropertyName("username")]
    public string Username { get; init; } = "";

    [JsonPropertyName("courseShortName")]
    public string CourseShortName { get; init; } = "";

    [JsonPropertyName("assignmentName")]
    public string AssignmentName { get; init; } = "";

    [JsonPropertyName("feedback")]
    public string Feedback { get; init; } = "";
}
