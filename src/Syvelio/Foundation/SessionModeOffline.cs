/*
 * Offline session settings that add a default scene path and a language to the shared settings.
 */
namespace Syvelio.Foundation
{
    /// <summary>
    /// Only RoomName and DesiredSpawnPointGroup are passed to the base record.
    /// </summary>
    public sealed record SessionModeOffline(string RoomName, Godot.StringName DesiredSpawnPointGroup, string DefaultScenePath, string Language)
        : SessionModeWithCrossRoomFeatures(RoomName, DesiredSpawnPointGroup), ISessionModeWithLanguage;
}
