/*
 * A scene node that plays its five exported AudioStreamPlayers in response to events from the
 * ISoundEffectService it gets from AppServiceLocator. _Ready checks that every player is assigned,
 * then subscribes one lambda per event. The teleport-visuals player is both started and stopped by
 * separate events.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.Sounds
{
    public partial class SoundEffectManager : Node
    {
        [Export] private AudioStreamPlayer _uiHoverPlayer;
        [Export] private AudioStreamPlayer _uiPressPlayer;
        [Export] private AudioStreamPlayer _clipboardTogglePlayer;
        [Export] private AudioStreamPlayer _playerControllerInvokedTeleport;
        [Export] private AudioStreamPlayer _playerControllerInvokedTeleportVisuals;

        private ISoundEffectService _soundEffectService;

        public override void _Ready()
        {
            base._Ready();
            
            _soundEffectService = AppServiceLocator.Get<ISoundEffectService>();
            
            // These asserts run before the subscriptions, so an unassigned player fails at ready
            // time rather than with a null reference when its event first fires.
            AssertionExceptionCustom.AssertNotNull(this, _uiHoverPlayer);
            AssertionExceptionCustom.AssertNotNull(this, _uiPressPlayer);
            AssertionExceptionCustom.AssertNotNull(this, _clipboardTogglePlayer);
            AssertionExceptionCustom.AssertNotNull(this, _playerControllerInvokedTeleport);
            AssertionExceptionCustom.AssertNotNull(this, _playerControllerInvokedTeleportVisuals);
            
            // Each lambda reads its field when the event fires, so the player must still be valid
            // whenever the service raises it.
            _soundEffectService.OnPlayUIHover += () => _uiHoverPlayer.Play();
            _soundEffectService.OnPlayUIPress += () => _uiPressPlayer.Play();
            _soundEffectService.OnPlayClipboardToggle += () => _clipboardTogglePlayer.Play();
            _soundEffectService.OnPlayPlayerControllerInvokedTeleport += () => _playerControllerInvokedTeleport.Play();
            _soundEffectService.OnPlayPlayerControllerInvokedTeleportVisuals += () => _playerControllerInvokedTeleportVisuals.Play();
            _soundEffectService.OnStopPlayerControllerInvokedTeleportVisuals += () => _playerControllerInvokedTeleportVisuals.Stop();
        }
    }
}
