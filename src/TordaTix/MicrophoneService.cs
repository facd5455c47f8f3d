/*
 * Wraps the TordaTix voice service. InitializeService starts it with a config whose server URL and
 * access key project settings may override. JoinVoiceChat then picks a room from the local
 * player's info and joins it. Capture follows the mute flag both on joining and on toggling inside
 * a room. Remote streams are cached per peer id for later lookup, and service events are re-raised
 * with this instance as sender.
 */
using System;
using System.Collections.Generic;
using Godot;
using Syvelio.Foundation;
using Syvelio.Utilities;

namespace TordaTix;

/// <summary>
/// The local player's microphone and voice chat over TordaTix. The voice room is the room the local
/// player is in: its id in an online session, otherwise its name.
/// </summary>
public class MicrophoneService : IMicrophoneService
{
    private readonly ITordaTixService _tordaTixService;
    private readonly ILocalPlayerInfoService _localPlayerInfoService;
    private readonly Dictionary<long, AudioStream> _streams = new();

    public MicrophoneService(ITordaTixService tordaTixService, ILocalPlayerInfoService localPlayerInfoService)
    {
        _tordaTixService = tordaTixService;
        _localPlayerInfoService = localPlayerInfoService;

        // The handlers are attached in the constructor, so service events are relayed from the
        // start.
        _tordaTixService.OnVoiceRoomJoined += (_, args) => OnVoiceChatJoined?.Invoke(this, args);
        _tordaTixService.OnVoiceRoomLeft += (_, _) => _streams.Clear();
        _tordaTixService.OnVoiceStreamAdded += (_, args) =>
        {
            // The indexer assignment means a peer announced twice keeps its newer stream instead
            // of throwing.
            _streams[args.PeerId] = args.Stream;
            OnRemoteVoiceStreamAdded?.Invoke(this, args);
        };
        _tordaTixService.OnVoiceStreamRemoved += (_, args) =>
        {
            _streams.Remove(args.PeerId);
            OnRemoteVoiceStreamRemoved?.Invoke(this, args);
        };
    }

    public event EventHandler<VoiceRoomJoinedArgs>? OnVoiceChatJoined;
    public event EventHandler<VoiceStreamAddedArgs>? OnRemoteVoiceStreamAdded;
    public event EventHandler<VoiceStreamRemovedArgs>? OnRemoteVoiceStreamRemoved;
    public event Action<bool>? OnMicrophoneToggle;

    /// <summary>
    /// This starts true, so the first join captures voice unless the microphone was muted before.
    /// </summary>
    public bool IsMicrophoneEnabled { get; private set; } = true;

    public void InitializeService()
    {
        // The project settings under syvelio/voice/ override the config's defaults.
        var config = new OdinVoiceConfig();
        config.ServerUrl = SettingsUtils.GetString(SettingsUtils.VoicePrefix + "server_url", config.ServerUrl);
        config.AccessKey = SettingsUtils.GetString(SettingsUtils.VoicePrefix + "access_key", config.AccessKey);
        _tordaTixService.StartRunning(config);
    }

    public bool ToggleMicrophone(bool? to = null)
    {
        // With no argument the flag flips. With a value it is set, so calling
        // ToggleMicrophone(false) twice leaves it false.
        IsMicrophoneEnabled = to ?? !IsMicrophoneEnabled;

        // Muting stops sending the voice; outside a room capture starts on joining.
        if (_tordaTixService.HasRoom)
        {
            if (IsMicrophoneEnabled)
                _tordaTixService.StartVoiceCapture();
            else
                _tordaTixService.StopVoiceCapture();
        }

        // Listeners are told even when an explicit value equals the current state.
        OnMicrophoneToggle?.Invoke(IsMicrophoneEnabled);
        return IsMicrophoneEnabled;
    }

    public bool JoinVoiceChat()
    {
        if (!_tordaTixService.IsRunning)
        {
            TordaTixLogger.Print("Voice chat can't be joined: the voice service is not running.");
            return false;
        }

        // When neither room id nor name is available, the room is "Default".
        var roomId = _localPlayerInfoService.TryGetSelectedRoomId(out var id)
            ? id
            : _localPlayerInfoService.TryGetSelectedRoomName(out var roomName) ? roomName : "Default";
        // A player without an id joins with an empty user id.
        var userId = _localPlayerInfoService.TryGetId(out var playerId) ? playerId : string.Empty;

        if (!_tordaTixService.JoinRoom(roomId, userId))
        {
            TordaTixLogger.PrintErr($"Failed to join voice room '{roomId}'.");
            return false;
        }

        // Capture only starts after a successful join.
        if (IsMicrophoneEnabled)
            _tordaTixService.StartVoiceCapture();

        return true;
    }

    public void LeaveVoiceChat()
    {
        // Without a room nothing is stopped or left, so a second call does nothing.
        if (!_tordaTixService.HasRoom)
            return;

        _tordaTixService.StopVoiceCapture();
        _tordaTixService.LeaveRoom();
    }

    public bool TryGetOwnVoicePeer(out long peer)
    {
        // peer is 0 when the service has no own peer id, so only the returned flag tells whether
        // one exists.
        peer = _tordaTixService.OwnPeerId ?? 0;
        return _tordaTixService.OwnPeerId.HasValue;
    }

    public bool TryGetStreamForVoicePeer(long peerId, out AudioStream stream)
    {
        // When false is returned, stream is null despite the non-nullable signature.
        return _streams.TryGetValue(peerId, out stream!);
    }
}
