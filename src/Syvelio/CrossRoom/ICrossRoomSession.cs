using System.Collections.Generic;
using Godot;

namespace Syvelio.CrossRoom;

/// <summary>
/// A cross room session, which can be on top of any runtime multiplayer API, such as Mirror, Netcode, etc.
/// </summary>
public interface ICrossRoomSession {
    /// <summary>
    /// Returns the MultiplayerApi implementation for this type of session (e.g. a MirrorOfflineCrossRoomFeatures.cs
    /// has a SceneMultiplayer that returns a MirrorOfflineCrossRoomFeatures.cs instance).
    /// </summary>
    SceneMultiplayer SceneMultiplayer { get; }
    
    /// <summary>
    /// The players currently in the cross-room session.
    /// </summary>
    IEnumerable<CrossRoomPlayer> Players { get; }

    void QueueFree();

    /// <summary>
    /// Check this before using a session held from earlier, because it may have been freed.
    /// </summary>
    bool IsValid();
}
