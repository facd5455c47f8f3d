/*
 * Turns each sound request into a plain C# event that SoundEffectManager turns into playback. The
 * service itself holds no audio state.
 */
using System;

namespace Syvelio.Sounds
{
    public class SoundEffectService : ISoundEffectService
    {
        /// <summary>
        /// Subscribers run synchronously when the matching method below is called. With none
        /// subscribed, ?.Invoke makes that call do nothing.
        /// </summary>
        public event Action OnPlayUIHover;
        public event Action OnPlayUIPress;
        public event Action OnPlayClipboardToggle;
        public event Action OnPlayPlayerControllerInvokedTeleport;
        public event Action OnPlayPlayerControllerInvokedTeleportVisuals;
        /// <summary>
        /// Raised by StopPlayerControllerInvokedTeleportVisuals, the one event here that stops a
        /// sound rather than starting one.
        /// </summary>
        public event Action OnStopPlayerControllerInvokedTeleportVisuals;
        
        /// <inheritdoc />
        public void PlayUIHover() => OnPlayUIHover?.Invoke();

        /// <inheritdoc />
        public void PlayUIPress() => OnPlayUIPress?.Invoke();

        /// <inheritdoc />
        public void PlayClipboardToggle() => OnPlayClipboardToggle?.Invoke();

        /// <inheritdoc />
        public void PlayPlayerInvokedControllerTeleport() => OnPlayPlayerControllerInvokedTeleport?.Invoke();

        /// <inheritdoc />
        public void PlayPlayerControllerInvokedTeleportVisuals() => OnPlayPlayerControllerInvokedTeleportVisuals?.Invoke();

        /// <inheritdoc />
        public void StopPlayerControllerInvokedTeleportVisuals() => OnStopPlayerControllerInvokedTeleportVisuals?.Invoke();
        
    }
}
