/*
 * LMS contract for looking up a display name along with a validity flag, and for sending grades or
 * completion status per course and assignment.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Syvelio.LMS;


/// <summary>
/// Values start at 1, so default(LmsAssignmentCompletion) is 0 and matches neither member.
/// </summary>
public enum LmsAssignmentCompletion {
    Incomplete=1,
    Complete=2
}

public interface ILmsService {
    Task<(string displayName, bool justValidation)> GetDisplayNameAndValidityCheck(string username, CancellationToken cancellationToken);
    Task SendAssignmentGrade(string courseShortName, string assignmentName, int grade, string feedback, CancellationToken cancellationToken);
    Task SendCompletionStatus(string courseShortName, string assignmentName, LmsAssignmentCompletion completionStatus, string feedback, CancellationToken cancellationToken);
}
