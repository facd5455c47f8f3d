/*
 * Configures and starts the native voice runtime through the wrapper, joins and leaves rooms, and
 * re-raises room and remote media events as .NET events that carry one audio stream per peer. Room
 * state comes from two places: CurrentRoomId is set from the join call's result, while OwnPeerId
 * arrives later through the RoomJoined event. Voice capture uses a background thread that pumps
 * the wrapper about every 16 ms until its token is cancelled. StopRunning stops capture, then
 * leaves the room, then stops the runtime.
 */
using System;
using System.Threading;

namespace TordaTix;

/// <summary>
/// Carries the remote peer and the audio stream the runtime returned for that peer's voice.
/// </summary>
public class VoiceStreamAddedArgs : EventArgs
{
    public VoiceStreamAddedArgs(long peerId, Godot.AudioStream stream)
    {
        PeerId = peerId;
        Stream = stream;
    }

    public long PeerId { get; }
    public Godot.AudioStream Stream { get; }
}

public class VoiceStreamRemovedArgs : EventArgs
{
    public VoiceStreamRemovedArgs(long peerId)
    {
        PeerId = peerId;
    }

    public long PeerId { get; }
}

public class TordaTixService : ITordaTixService, IDisposable
{
    /// <summary>
    /// Created along with the service, so constructing the service throws if the native voice class
    /// cannot be instantiated.
    /// </summary>
    private readonly OdinVoiceWrapper _odinVoice = new();

    public event EventHandler<VoiceRoomJoinedArgs>? OnVoiceRoomJoined;

    public event EventHandler? OnVoiceRoomLeft;

    public event EventHandler<VoiceStreamAddedArgs>? OnVoiceStreamAdded;
    public event EventHandler<VoiceStreamRemovedArgs>? OnVoiceStreamRemoved;

    private CancellationTokenSource? _voiceProcessingCts;
    public bool IsRunning { get; private set; }
    public bool HasRoom => CurrentRoomId != null;
    public string? CurrentRoomId { get; private set; }
    public bool IsConnected => OwnPeerId.HasValue;
    public long? OwnPeerId { get; private set; }

    /// <summary>
    /// The wrapper lives as long as this service, so its events are subscribed once and stay
    /// through every stop and start.
    /// </summary>
    public TordaTixService()
    {
        _odinVoice.Events.RoomJoined += OnRoomJoined;
        _odinVoice.Events.RoomLeft += OnRoomLeft;
        _odinVoice.Events.MediaAdded += OnMediaAdded;
        _odinVoice.Events.MediaRemoved += OnMediaRemoved;
    }

    public bool StartRunning(OdinVoiceConfig config)
    {
        // A second start without a StopRunning in between is refused and returns false.
        if (IsRunning)
        {
            TordaTixLogger.PrintErr("Voice service is already running and must be stopped first");
            return false;
        }

        _odinVoice.ServerUrl = config.ServerUrl;
        _odinVoice.AccessKey = config.AccessKey;
        // The runtime's sample rate follows the engine's audio mix rate, for example 48000 when
        // the mixer runs at 48 kHz.
        _odinVoice.SampleRate = (int)Godot.AudioServer.GetMixRate();

        IsRunning = _odinVoice.StartRuntime();

        if (!IsRunning)
        {
            TordaTixLogger.PrintErr(
                "Failed to start the Odin Voice runtime. Ensure the plugin is properly loaded and that Odin Voice is configured correctly");
        }

        return IsRunning;
    }

    public void StopRunning()
    {
        if (!IsRunning)
            return;

        // Capture is stopped and the room left before the runtime stops, so neither is still
        // active when the runtime goes down.
        StopVoiceCapture();
        LeaveRoom();

        _odinVoice.StopRuntime();
        IsRunning = false;
    }

    public bool JoinRoom(string roomId, string userId)
    {
        var roomToken = _odinVoice.GenerateRoomToken(roomId, userId);
        var worked = _odinVoice.JoinRoom(roomToken);
        // On failure the room id is cleared, so HasRoom is true only after a successful join;
        // OwnPeerId still waits for the RoomJoined event.
        CurrentRoomId = worked ? roomId : null;

        return worked;
    }

    public void LeaveRoom()
    {
        if (!HasRoom)
            return;

        // Cleared first, so HasRoom is already false even if the native leave call throws.
        CurrentRoomId = null;
        _odinVoice.LeaveRoom();
    }

    private void OnRoomJoined(long peerId)
    {
        OwnPeerId = peerId;

        OnVoiceRoomJoined?.Invoke(this, new VoiceRoomJoinedArgs(peerId));
    }

    private void OnRoomLeft()
    {
        OwnPeerId = null;

        OnVoiceRoomLeft?.Invoke(this, EventArgs.Empty);
    }

    private void OnMediaAdded(long peerId, ulong mediaId)
    {
        // Own media is skipped, so only remote peers get streams; until RoomJoined arrives
        // OwnPeerId is null and every peer passes this check.
        if (peerId == OwnPeerId)
            return;

        // A missing stream is logged rather than raised, so subscribers only ever receive non-null
        // streams.
        if (_odinVoice.TryGetVoiceStreamForPeer(peerId, out var stream) && stream != null)
        {
            OnVoiceStreamAdded?.Invoke(this, new VoiceStreamAddedArgs(peerId, stream));
        }
        else
        {
            TordaTixLogger.PrintErr("Odin media was added, but a voice audio stream could not be found.");
        }
    }

    private void OnMediaRemoved(long peerId, ulong mediaId)
    {
        if (peerId == OwnPeerId)
            return;

        OnVoiceStreamRemoved?.Invoke(this, new VoiceStreamRemovedArgs(peerId));
    }

    public bool StartVoiceCapture()
    {
        // The pump thread is started first; the result reported is that of the native capture
        // start alone.
        StartBackgroundVoiceCapture();

        return _odinVoice.StartVoiceCapture();
    }

    public void StopVoiceCapture()
    {
        // Cancelling only signals the thread, which may finish its current pass before it exits.
        StopBackgroundVoiceCapture();

        _odinVoice.StopVoiceCapture();
    }

    private void StartBackgroundVoiceCapture()
    {
        _voiceProcessingCts = new CancellationTokenSource();
        var token = _voiceProcessingCts.Token;
        var thread = new Thread(() =>
        {
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

            while (!token.IsCancellationRequested)
            {
                // Any exception ends the loop and with it the thread; nothing pumps capture again
                // until StartVoiceCapture creates a new thread.
                try
                {
                    // Pump voice capture on a thread
                    _odinVoice.ProcessVoiceCapture();

                    // Control update rate
                    Thread.Sleep(16); // ~60 FPS
                }
                catch (ObjectDisposedException)
                {
                    // Racy, but we don't publicly allow the wrapper to be disposed unless
                    // the voice system is being shut down.
                    break;
                }
                catch (Exception ex)
                {
                    TordaTixLogger.PrintErr($"Error in voice processing: {ex.Message}");
                    break;
                }
            }
        })
        {
            // A background thread does not keep the process alive on exit.
            IsBackground = true,
            Name = "TordaTixProcessing"
        };

        thread.Start();
    }

    private void StopBackgroundVoiceCapture()
    {
        // Null before the first StartVoiceCapture, in which case there is nothing to cancel.
        _voiceProcessingCts?.Cancel();
    }

    public void Dispose()
    {
        // Capture is stopped before the wrapper is disposed, because the pump thread calls into
        // the wrapper.
        StopVoiceCapture();
        _odinVoice.Dispose();
    }
}
