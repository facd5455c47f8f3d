/*
 * Shows a player's name tag with mute icons and a speech indicator, and decides when its rendering
 * needs refreshing. _Ready fetches the microphone service and, on the multiplayer authority only,
 * mirrors the local mic state into the muted and unmuted icons. Each frame with a multiplayer
 * peer, _Process passes the remote speaker's state to the speech indicator and raises
 * RedrawRequested at most once per ThrottleDrawInterval, while muted-icon visibility changes raise
 * it at once.
 */
using Godot;
using System;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using TordaTix;

namespace Syvelio.UI.NameTag;

public partial class UINameTag : PanelContainer
{
    [Export] private Label _nameLabel = null!;
    [Export] private Sprite2D _mutedIcon = null!;
    [Export] private Sprite2D _unmutedIcon = null!;
    [Export] private SpeechIndicator _speechIndicator = null!;
    
    /// <summary>
    /// Seconds between throttled redraws; it limits only speech-indicator redraws, not icon
    /// visibility changes.
    /// </summary>
    public double ThrottleDrawInterval = .1; // 10 fps
    
    private RemotePlayerSpeaker _playerSpeaker = null!;
    private IMicrophoneService _microphoneService = null!;
    /// <summary>
    /// Keeps growing while nothing is pending, so the first request after a quiet spell fires at
    /// once; with deltas of 0.016 it reaches 0.1 after seven frames (0.112), not six (0.096).
    /// </summary>
    private double _timeSinceLastDraw;
    /// <summary>
    /// Latches a redraw wish so one that arrives inside the throttle window is held and sent when
    /// the window ends.
    /// </summary>
    private bool _speechIndicatorWantsRedraw;
    public event Action? RedrawRequested;
    
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _mutedIcon);
        AssertionExceptionCustom.AssertNotNull(this, _unmutedIcon);
        AssertionExceptionCustom.AssertNotNull(this, _speechIndicator);
        AssertionExceptionCustom.AssertNotNull(this, _nameLabel);
        
        _microphoneService = AppServiceLocator.Get<IMicrophoneService>();
        // The initial call sets the icons before subscribing, so they match the current mic state
        // before any toggle event.
        if (Multiplayer.HasMultiplayerPeer() && IsMultiplayerAuthority())
        {
            MicrophoneToggled(_microphoneService.IsMicrophoneEnabled);
            _microphoneService.OnMicrophoneToggle += MicrophoneToggled;
        }
        _mutedIcon.VisibilityChanged += RequestRedraw;
    }

    public override void _Process(double delta)
    {
        if (!Multiplayer.HasMultiplayerPeer())
            return;

        UpdateVoiceLevelVisualization();

        if (_speechIndicator.ShouldRedraw)
            _speechIndicatorWantsRedraw = true;

        _timeSinceLastDraw += delta;

        if (_speechIndicatorWantsRedraw && _timeSinceLastDraw >= ThrottleDrawInterval)
        {
            _timeSinceLastDraw = 0;
            _speechIndicatorWantsRedraw = false;
            RequestRedraw();
        }
    }

    private void MicrophoneToggled(bool isMicrophoneEnabled)
    {
        AssertionExceptionCustom.AssertNotNull(this, _mutedIcon);
        AssertionExceptionCustom.AssertNotNull(this, _unmutedIcon);
        
        _unmutedIcon.Visible = isMicrophoneEnabled;
        _mutedIcon.Visible = !isMicrophoneEnabled;
    }

    public override void _ExitTree()
    {
        // Removing a handler that was never added does nothing in C#, so this is harmless on tags
        // that are not the authority.
        _microphoneService.OnMicrophoneToggle -= MicrophoneToggled;
    }

    private void RequestRedraw()
    {
        RedrawRequested?.Invoke();
    }

    public void SetRemotePlayerSpeaker(RemotePlayerSpeaker speaker)
    {
        _playerSpeaker = speaker;
    }
    
    public void SetNameOnNameTag(string name)
    {
        AssertionExceptionCustom.AssertNotNull(this, _nameLabel);
        _nameLabel.Text = name;
    }

    private void UpdateVoiceLevelVisualization()
    {
        AssertionExceptionCustom.AssertNotNull(this, _microphoneService);
        AssertionExceptionCustom.AssertNotNull(this, _speechIndicator);
        // SetRemotePlayerSpeaker has to run before the first _Process that has a multiplayer peer,
        // or this check fails.
        AssertionExceptionCustom.AssertNotNull(this, _playerSpeaker);

        if (_playerSpeaker.IsPlayerSpeaking())
        {
            _speechIndicator.SetSpeakingTo(true);
        }
    }
}
