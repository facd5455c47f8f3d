using System;

namespace TordaTix;

/// <summary>
/// The voice connection and room. A room can only be joined while the service is running.
/// </summary>
public interface ITordaTixService
{
    /// <summary>Emitted when a voice room is joined.</summary>
    event EventHandler<VoiceRoomJoinedArgs> OnVoiceRoomJoined;

    /// <summary>Emitted when a voice room is left.</summary>
    event EventHandler OnVoiceRoomLeft;

    /// <summary>Emitted when a remote voice stream is added.</summary>
    event EventHandler<VoiceStreamAddedArgs> OnVoiceStreamAdded;

    /// <summary>Emitted when a remote voice stream is removed.</summary>
    event EventHandler<VoiceStreamRemovedArgs> OnVoiceStreamRemoved;

    /// <summary>Returns true if the service is running.</summary>
    bool IsRunning { get; }

    /// <summary>Returns true if the service is in a room.</summary>
    bool HasRoom { get; }

    /// <summary>Returns the current room ID, or an empty string when not in a room.</summary>
    string CurrentRoomId { get; }

    /// <summary>Returns true if the service is connected to Odin.</summary>
    bool IsConnected { get; }

    /// <summary>Returns the own peer ID, if any.</summary>
    long? OwnPeerId { get; }

    /// <summary>Starts the service using the given config.</summary>
    public bool StartRunning(OdinVoiceConfig config);

    /// <summary>Stops the service. Closes the connection and leaves the room if required.</summary>
    void StopRunning();

    /// <summary>Joins the specified room. Leaves the current room first if required.</summary>
    bool JoinRoom(string roomId, string userId);

    /// <summary>Leaves the current room.</summary>
    void LeaveRoom();

    /// <summary>Starts local voice capture.</summary>
    bool StartVoiceCapture();

    /// <summary>Stops local voice capture.</summary>
    void StopVoiceCapture();
}
