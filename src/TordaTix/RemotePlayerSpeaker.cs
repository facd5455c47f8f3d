using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Synchronisation;

namespace TordaTix;

/// <summary>
/// Plays the voice of the remote player it belongs to, at its avatar. The player's own peer makes
/// its voice peer known through <see cref="VoicePeerId"/>; the other peers play that peer's stream.
/// </summary>
public partial class RemotePlayerSpeaker : AudioStreamPlayer3D
{
    private const long NoVoicePeer = -1;

    /// <summary>Peak amplitude above which the player counts as speaking.</summary>
    [Export] private float _speakingThreshold = 0.05f;

    private IMicrophoneService _microphoneService = null!;
    private long _playedVoicePeerId = NoVoicePeer;

    [Synchronize] public long VoicePeerId { get; set; } = NoVoicePeer;

    public override void _Ready()
    {
        _microphoneService = AppServiceLocator.Get<IMicrophoneService>();
        _microphoneService.OnRemoteVoiceStreamAdded += OnRemoteVoiceStreamAdded;
        _microphoneService.OnRemoteVoiceStreamRemoved += OnRemoteVoiceStreamRemoved;
        this.CreateSynchronizer();
    }

    public override void _ExitTree()
    {
        _microphoneService.OnRemoteVoiceStreamAdded -= OnRemoteVoiceStreamAdded;
        _microphoneService.OnRemoteVoiceStreamRemoved -= OnRemoteVoiceStreamRemoved;
    }

    public override void _Process(double delta)
    {
        if (!Multiplayer.HasMultiplayerPeer())
            return;

        if (IsMultiplayerAuthority())
        {
            VoicePeerId = _microphoneService.TryGetOwnVoicePeer(out var ownPeer) ? ownPeer : NoVoicePeer;
            return;
        }

        // A stream that arrives later than the peer id comes through OnRemoteVoiceStreamAdded.
        if (VoicePeerId == _playedVoicePeerId)
            return;

        _playedVoicePeerId = VoicePeerId;
        if (_microphoneService.TryGetStreamForVoicePeer(VoicePeerId, out var stream))
            PlayVoice(stream);
        else
            Stop();
    }

    public bool IsPlayerSpeaking()
    {
        return Playing && HasStreamPlayback()
            && OdinVoiceStreamUtils.GetPeakAmplitude(GetStreamPlayback()) > _speakingThreshold;
    }

    private void OnRemoteVoiceStreamAdded(object? sender, VoiceStreamAddedArgs args)
    {
        if (args.PeerId == VoicePeerId && !IsMultiplayerAuthority())
        {
            _playedVoicePeerId = args.PeerId;
            PlayVoice(args.Stream);
        }
    }

    private void OnRemoteVoiceStreamRemoved(object? sender, VoiceStreamRemovedArgs args)
    {
        if (args.PeerId == _playedVoicePeerId)
            Stop();
    }

    private void PlayVoice(AudioStream stream)
    {
        Stream = stream;
        Play();
    }
}
