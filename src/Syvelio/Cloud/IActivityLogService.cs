namespace Syvelio.Cloud;

/// <summary>
/// Posts an activity log entry for the local player's online session while the player is in it.
/// </summary>
public interface IActivityLogService
{
}
