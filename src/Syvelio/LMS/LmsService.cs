/*
 * Resolves a learner's display name and sends grades and completion status to an LMS through the
 * cloud client. The name lookup tries Moodle when it is enabled and present, then the xAPI agent
 * under DefaultHomePage, and otherwise falls back to the username with a false flag. Grades go out
 * only through Moodle, addressed by the external id from the local player's device details. A
 * completion status is sent as a grade whose value is the enum cast to int.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Settings.App;

namespace Syvelio.LMS;

public class LmsService : ILmsService
{
    private ICloudSettings cloudSettings;
    private Cloud.ICloudClient cloudClient;

    public const string DefaultHomePage = "https://syvelio.app";

    public LmsService(ICloudSettings cloudSettings, Cloud.ICloudClient cloudClient)
    {
        this.cloudSettings = cloudSettings;
        this.cloudClient = cloudClient;
    }

    /// <summary>
    /// The flag is true only when a name came back from Moodle or xAPI. For example, if Moodle
    /// fails and the xAPI name list is empty, the result is (username, false).
    /// </summary>
    public async Task<(string displayName, bool justValidation)> GetDisplayNameAndValidityCheck(string username, CancellationToken cancellationToken)
    {
        // Moodle が有効な場合は Moodle から取得する
        if (cloudSettings.UseMoodle && cloudClient.Moodle is not null)
        {
            var response = await cloudClient.Moodle.GetDisplayName(username, cancellationToken);
            if (response.Succeeded && response.Data is not null)
            {
                return (response.Data.Name, true);
            }
        }

        // xAPI から取得する
        var xapiResponse = await cloudClient.XApi.GetAgent(username, DefaultHomePage, cancellationToken);
        // This guards against null data, a null or empty Name list and an empty first entry. Only
        // the first name is used.
        if (xapiResponse.Succeeded && xapiResponse.Data?.Name is not null
            && xapiResponse.Data.Name.Count > 0 && !string.IsNullOrEmpty(xapiResponse.Data.Name[0]))
        {
            return (xapiResponse.Data.Name[0], true);
        }

        // username を返す
        return (username, false);
    }

    public async Task SendAssignmentGrade(string courseShortName, string assignmentName, int grade, string feedback, CancellationToken cancellationToken)
    {
        var localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        // When the device details are unavailable, the method returns quietly without logging or
        // sending anything.
        if (!localPlayerInfoService.TryGetDeviceDetails(out var deviceDetails))
        {
            return;
        }

        // The device details can still be null after the call succeeds, so the username may be
        // null and is checked below.
        string? username = deviceDetails?.PlayerExternalId;

        if (cloudSettings.UseMoodle && cloudClient.Moodle is not null)
        {
            if (username is not null)
            {
                var request = new MoodleSendAssignmentGradeRequest
                {
                    Username = username,
                    CourseShortName = courseShortName,
                    AssignmentName = assignmentName,
                    Grade = grade,
                    Feedback = feedback
                };

                await cloudClient.Moodle.SendAssignmentGrade(request, cancellationToken);
            }
            else
            {
                Log.Write($"{nameof(SendAssignmentGrade)}: Username is not found.", LogLevel.Error, LogContext.None, true);
            }
        }
    }

    public async Task SendCompletionStatus(string courseShortName, string assignmentName, LmsAssignmentCompletion completionStatus, string feedback, CancellationToken cancellationToken)
    {
        if (cloudSettings.UseMoodle)
        {
            // The grade sent is the numeric value of the completion enum. SendAssignmentGrade
            // checks again that the Moodle client exists, so nothing is sent when it is null.
            await SendAssignmentGrade(courseShortName, assignmentName, (int)completionStatus, feedback, cancellationToken);
        }
    }
}
