/*
 * Declares sound calls for UI hover and press, clipboard toggle and controller teleport, each
 * paired with a parameterless event; teleport visuals have both a play call and a stop call.
 */
using System;

namespace Syvelio.Sounds;

public interface ISoundEffectService
{
    void PlayUIHover();
    void PlayUIPress();
    void PlayClipboardToggle();
    void PlayPlayerInvokedControllerTeleport();
    void PlayPlayerControllerInvokedTeleportVisuals();
    void StopPlayerControllerInvokedTeleportVisuals();

    event Action OnPlayUIHover;
    event Action OnPlayUIPress;
    event Action OnPlayClipboardToggle;
    event Action OnPlayPlayerControllerInvokedTeleport;
    event Action OnPlayPlayerControllerInvokedTeleportVisuals;
    event Action OnStopPlayerControllerInvokedTeleportVisuals;
}
