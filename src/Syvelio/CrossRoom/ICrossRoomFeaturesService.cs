using System;

namespace Syvelio.CrossRoom;

/// <summary>
/// Provides the instance of the currently enabled type of cross room features, or null if none.
///
/// Used for cross-room features such as Breakout Rooms. Mainly for scene nodes to know how to register
/// themselves, so they don't depend on e.g. the Breakout Rooms code.
///
/// This feature is implemented like an inversion of control because it a) allows the user to switch between room
/// instances and cross room sessions, and b) because it centralizes cross room code and avoids duplicating it for each
/// type of cross room session.
/// </summary>
public interface ICrossRoomFeaturesService {
    /// <summary>
    /// Returns the current session that was started with `Register`, or null if none.
    /// </summary>
    ICrossRoomSession GetCurrentSessionOrNull();

    /// <summary>
    /// Registers the given cross room session as the current one.
    /// Called by a node that knows what type of multiplayer it instantiated (e.g. MirrorOfflineCrossRoomFeatures).
    /// </summary>
    void Register(ICrossRoomSession features);

    /// <summary>
    /// Unregisters the given cross room session responsible for the current session, if any.
    /// Called when that node is removed from the scene.
    /// </summary>
    void Unregister(ICrossRoomSession features);

    /// <summary>
    /// Fired when the game switches to a cross room session.
    /// </summary>
    event Action<ICrossRoomSession> CrossRoomFeaturesBecameAvailable;

    /// <summary>
    /// Fired when the session ends.
    /// </summary>
    event Action CrossRoomFeaturesBecameUnavailable;
}
