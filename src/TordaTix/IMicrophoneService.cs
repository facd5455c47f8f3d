using System;
using Godot;
using TordaTix;

namespace TordaTix;

/// <summary>
/// Microphone and voice chat for the local player. InitializeService runs before the other calls.
/// </summary>
public interface IMicrophoneService
{
    #region Events

    /// <summary>Emitted when a voice chat is joined.</summary>
    event EventHandler<VoiceRoomJoinedArgs> OnVoiceChatJoined;

    /// <summary>Emitted when a remote voice stream is added.</summary>
    event EventHandler<VoiceStreamAddedArgs> OnRemoteVoiceStreamAdded;

    /// <summary>Emitted when a remote voice stream is removed.</summary>
    event EventHandler<VoiceStreamRemovedArgs> OnRemoteVoiceStreamRemoved;

    /// <summary>
    /// Raised with the new microphone state.
    /// </summary>
    event Action<bool> OnMicrophoneToggle;

    #endregion

    #region Properties

    /// <summary>Microphone enabled.</summary>
    bool IsMicrophoneEnabled { get; }

    #endregion

    #region Methods

    /// <summary>
    /// This method is used to initialize the microphone service.
    /// </summary>
    void InitializeService();

    /// <summary>
    /// Toggle microphone.
    /// </summary>
    /// <param name="to"></param>
    /// <returns>New value for the microphone state.</returns>
    bool ToggleMicrophone(bool? to = null);

    /// <summary>
    /// Joins voice chat related to the current player and session.
    /// </summary>
    bool JoinVoiceChat();

    /// <summary>
    /// Leaves voice chat related to the current player and session.
    /// </summary>
    void LeaveVoiceChat();

    /// <summary>
    /// Try get local peer id.
    /// </summary>
    /// <param name="peer"></param>
    /// <returns>True if player has set one or more peer IDs via SetPeerIds.</returns>
    bool TryGetOwnVoicePeer(out long peer);

    /// <summary>
    /// Try get <see cref="AudioStream"/> for peer.
    /// </summary>
    /// <param name="peerId"></param>
    /// <param name="stream"></param>
    /// <returns>True if found, otherwise false.</returns>
    bool TryGetStreamForVoicePeer(long peerId, out AudioStream stream);
    #endregion
}
