/*
 * Drives a video viewer panel in Godot whose play, pause, seek, volume and close actions are
 * shared across a multiplayer session. Local UI handlers apply a change on this peer and then send
 * an RPC to peer 1, and most RPC targets act only when the running peer is the multiplayer
 * authority. _Process keeps the playback slider and time label in step with the stream while it
 * plays unpaused, and updates the play/pause icon every frame. SetupItem must run before playback,
 * since it loads the Theora stream and sets the slider range from its length.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.DocumentViewer.UI;

namespace Syvelio.DocumentViewer.Files.VideoPlayer;
#nullable disable

public partial class VideoPlayer : DocumentViewerUI
{
    [Export]
    private VideoStreamPlayer _videoStreamPlayer;

    [ExportCategory("Playback Slider")]
    [Export]
    private HSlider _playbackSlider;

    [Export]
    private Label _playbackTimeLabel;

    [ExportCategory("Play Button")]
    [Export]
    private TextureButton _playPauseButton;

    [Export]
    private Texture2D _playTexture;

    [Export]
    private Texture2D _pauseTexture;

    [ExportCategory("Volume")]
    [Export]
    private HSlider _volumeSlider;

    [Export]
    private TextureButton _volumeButton;

    [Export]
    private Texture2D _muteTexture2D;

    [Export]
    private Texture2D _unmuteTexture2D;

    [Export]
    private TextureButton _closeButton;

    private IPlatformInfo _platformInfo;

    public override void _Ready()
    {
        base._Ready();
        // TogglePlayRpc reads this service, so it must be set here before any play request
        // arrives.
        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();

        AssertionExceptionCustom.AssertNotNull(this, _videoStreamPlayer);
        AssertionExceptionCustom.AssertNotNull(this, _playbackSlider);
        AssertionExceptionCustom.AssertNotNull(this, _playbackTimeLabel);
        AssertionExceptionCustom.AssertNotNull(this, _playPauseButton);
        AssertionExceptionCustom.AssertNotNull(this, _playTexture);
        AssertionExceptionCustom.AssertNotNull(this, _pauseTexture);
        AssertionExceptionCustom.AssertNotNull(this, _volumeSlider);
        AssertionExceptionCustom.AssertNotNull(this, _volumeButton);
        AssertionExceptionCustom.AssertNotNull(this, _muteTexture2D);
        AssertionExceptionCustom.AssertNotNull(this, _unmuteTexture2D);
        AssertionExceptionCustom.AssertNotNull(this, _closeButton);

        _playbackSlider.DragStarted += OnPlaybackDragStarted;
        _playbackSlider.DragEnded += OnPlaybackDragEnded;
        _volumeSlider.DragEnded += OnVolumeDragEnded;
        _volumeSlider.ValueChanged += OnVolumeValueChanged;
        _volumeButton.Pressed += ToggleMuteRpc;
        _playPauseButton.Pressed += PlayToggle;
        _closeButton.Pressed += CloseButtonOnPressed;


        // Pushes the player's starting volume through SetVolumeValueRpc so that, on the authority,
        // the slider matches it; the slider's ValueChanged handler then applies the value back to
        // the player.
        SetVolumeValueRpc(_videoStreamPlayer.Volume);
    }
    public override void _Process(double delta)
    {
        base._Process(delta);

        // The slider only follows the stream while it is actively playing; a drag pauses the
        // stream, so the user's slider position is not overwritten mid-drag.
        if (!_videoStreamPlayer.IsPaused() && _videoStreamPlayer.IsPlaying())
        {
            _playbackSlider.Value = _videoStreamPlayer.GetStreamPosition();
            _playbackTimeLabel.Text = GetConvertedPlaybackTime(_videoStreamPlayer.GetStreamPosition());
        }

        ProcessButtonTexture();
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        _playbackSlider.DragStarted -= OnPlaybackDragStarted;
        _playbackSlider.DragEnded -= OnPlaybackDragEnded;
        _volumeSlider.DragEnded -= OnVolumeDragEnded;
        _volumeSlider.ValueChanged -= OnVolumeValueChanged;
        _playPauseButton.Pressed -= PlayToggle;
    }

    private void OnPlaybackDragStarted()
    {
        // Pausing at drag start stops _Process from moving the slider under the user's hand.
        SetPaused(true);
    }

    private void OnPlaybackDragEnded(bool valueChanged)
    {
        // Sends the seek target to peer 1 and then seeks locally; the handler there ignores it
        // unless that peer is the authority.
        RpcId(1, MethodName.SetSliderValueRpc, _playbackSlider.Value);
        _videoStreamPlayer.SetStreamPosition(_playbackSlider.Value);
        SetPaused(false);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void SetSliderValueRpc(float value)
    {
        // With CallLocal this also runs on the calling peer, and the guard limits the change to
        // the authority.
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        _playbackSlider.Value = value;
        _videoStreamPlayer.SetStreamPosition(value);
    }

    private void ProcessButtonTexture()
    {
        // Paused is checked first so a paused stream shows the play icon whatever IsPlaying
        // reports; a stopped stream falls through to the play icon as well.
        if (_videoStreamPlayer.IsPaused())
        {
            _playPauseButton.TextureNormal = _playTexture;
            return;
        }

        if (_videoStreamPlayer.IsPlaying())
        {
            _playPauseButton.TextureNormal = _pauseTexture;
            return;
        }

        _playPauseButton.TextureNormal = _playTexture;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void PlayToggle()
    {
        // Not started yet: the authority starts playback on every peer through TogglePlayRpc,
        // while any other peer asks peer 1 to run PlayToggle, which then broadcasts.
        if (!_videoStreamPlayer.IsPlaying())
        {
            if (IsMultiplayerAuthority())
            {
                Rpc(MethodName.TogglePlayRpc);
                return;
            }

            RpcId(1, MethodName.PlayToggle);

            return;
        }
        
        // Once the stream is playing, the toggle only flips the pause state, locally and on peer
        // 1.
        if (_videoStreamPlayer.IsPaused())
        {
            SetPaused(false);
            return;
        }

        SetPaused(true);
    }

    private void SetPaused(bool paused)
    {
        _videoStreamPlayer.SetPaused(paused);
        // The local pause is applied first so this peer responds at once; peer 1 applies it only
        // if it is the authority.
        RpcId(1, MethodName.SetPausedRpc, paused);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void SetPausedRpc(bool paused)
    {
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        _videoStreamPlayer.SetPaused(paused);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void TogglePlayRpc()
    {
        // Peers without a local player skip starting playback.
        if (!_platformInfo.HasLocalPlayer)
        {
            return;
        }

        _videoStreamPlayer.Play();
    }

    private void OnVolumeDragEnded(bool valueChanged)
    {
        RpcId(1, MethodName.SetVolumeValueRpc, _volumeSlider.Value);
        _videoStreamPlayer.Volume = (float)_volumeSlider.Value;
        // A value of zero or below shows the mute icon.
        _volumeButton.TextureNormal = _volumeSlider.Value <= 0 ? _muteTexture2D : _unmuteTexture2D;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void SetVolumeValueRpc(float value)
    {
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        // Keeps the slider value from before the change so unmuting can restore it; setting the
        // slider then fires OnVolumeValueChanged, which updates the player volume and icon.
        _previousVolume = _volumeSlider.Value;
        _volumeSlider.Value = value;
    }

    private void OnVolumeValueChanged(double value)
    {
        _videoStreamPlayer.Volume = (float)value;
        _volumeButton.TextureNormal = value <= 0 ? _muteTexture2D : _unmuteTexture2D;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void ToggleMuteRpc()
    {
        // A non-authority peer forwards the toggle to peer 1 and flips its own slider between 0
        // and the remembered volume, swapping the stored value; e.g. volume 0.6 with 1 stored
        // gives a slider of 0 and a stored value of 0.6.
        if (!IsMultiplayerAuthority())
        {
            RpcId(1, MethodName.ToggleMuteRpc);
            double current = _volumeSlider.Value;
            _volumeSlider.Value = _videoStreamPlayer.Volume > 0 ? 0 : _previousVolume;
            _previousVolume = current;
            return;
        }

        // On the authority, muting goes through SetVolumeValueRpc(0), which stores the current
        // value first; otherwise the stored volume is restored.
        if (_videoStreamPlayer.Volume > 0)
        {
            SetVolumeValueRpc(0);
            return;
        }

        _volumeButton.TextureNormal = _unmuteTexture2D;
        SetVolumeValueRpc((float)_previousVolume);
    }

    private static string GetConvertedPlaybackTime(double streamPosition)
    {
        // E.g. 3725.4 s gives hour 1, minute 125.4 / 60 = 2 and seconds 5.4 truncated to 5, so
        // "1:2:5"; the fields are not zero padded.
        int hour = (int)(streamPosition / 3600);
        int minute = (int)((streamPosition % 3600) / 60);
        int seconds = (int)(streamPosition % 60);

        return $"{hour}:{minute}:{seconds}";
    }

    public override async Task SetupItem(FileItem fileItem)
    {
        try
        {
            // A null item, a non-video type or an empty path returns without loading anything.
            if (fileItem == null || fileItem.Type != FileType.Video || string.IsNullOrEmpty(fileItem.Path))
            {
                return;
            }

            await base.SetupItem(fileItem);
            _videoStreamPlayer.Stream = ResourceLoader.Load<VideoStreamTheora>(fileItem.Path);
            // The slider range matches the stream length, so a slider value maps directly onto a
            // stream position.
            _playbackSlider.MaxValue = _videoStreamPlayer.GetStreamLength();

            if (_videoStreamPlayer.Autoplay)
            {
                _videoStreamPlayer.Play();
            }
        }
        catch (Exception e)
        {
            // Exceptions are logged, not rethrown, so the caller's await completes normally.
            Log.Write(e.ToString(), LogLevel.Error, LogContext.None);
        }

    }

    /// <summary>
    /// Starts at 1, so unmuting before any recorded change restores a volume of 1.
    /// </summary>
    private double _previousVolume = 1;

    private void CloseButtonOnPressed()
    {
        // The close request goes to peer 1, and only the authority frees the viewer.
        RpcId(1, MethodName.CloseViewer);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void CloseViewer()
    {
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        // Frees the scene owner, which removes the whole viewer and not only this node.
        Owner.QueueFree();
    }
}
