/*
 * Coordinates teleports: Start claims a single active teleport for a caller, and Finish from that
 * same caller releases it and, when valid, raises OnValid with the destination. Constraint calls
 * are only forwarded as events, and nothing is stored here. TeleportPlayer takes a separate path,
 * raising the app teleport event, optionally wrapped in a fade.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Syvelio.App;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;
using Syvelio.Sounds;

namespace Syvelio.Player.Common.Teleport;

public class TeleportService : ITeleportService
{
    private readonly IAppEventService _appEventService;
    private readonly IAppLoadingScreen _appLoadingScreen;
    private readonly ISoundEffectService _soundEffectService;

    public TeleportService(
        IAppEventService appEventService,
        IAppLoadingScreen appLoadingScreen,
        ISoundEffectService soundEffectService)
    {
        _appEventService = appEventService;
        _appLoadingScreen = appLoadingScreen;
        _soundEffectService = soundEffectService;
    }

    public event TeleportEventHandler OnValid;
    public event TeleportConstraintAddedEventHandler OnTeleportConstraintAdded;
    public event TeleportConstraintRemovedEventHandler OnTeleportConstraintRemoved;

    private bool IsActive { get; set; }
    /// <summary>
    /// Identifies which caller started the active teleport, and Finish compares it by reference.
    /// </summary>
    private object Owner { get; set; }

    public bool Start(object caller)
    {
        // A second Start while a teleport is active fails instead of taking over, so only the
        // owner can finish it.
        if (IsActive)
        {
            return false;
        }

        IsActive = true;
        Owner = caller;

        return true;
    }

    public void Finish(object caller, Vector3 to, bool isValid = true, bool noOffset = false, bool isTeleportPlayerControllerInvoked = false)
    {
        if (!IsActive || Owner != caller)
        {
            return;
        }

        IsActive = false;
        Owner = null;

        // An invalid finish has already released ownership above, so a cancelled teleport does not
        // block the next Start.
        if (!isValid)
        {
            return;
        }

        OnValid?.Invoke(to, noOffset);

        if (isTeleportPlayerControllerInvoked)
        {
            _soundEffectService.PlayPlayerInvokedControllerTeleport();
        }
    }

    public void AddTeleportConstraint(ITeleportConstraint teleportConstraint)
    {
        OnTeleportConstraintAdded?.Invoke(teleportConstraint);
    }

    public void RemoveTeleportConstraint(ITeleportConstraint teleportConstraint)
    {
        OnTeleportConstraintRemoved?.Invoke(teleportConstraint);
    }

    public async Task TeleportPlayer(Vector3 globalPosition, Vector3 globalRotation, bool fadeBeforeMovingThePlayer = false, bool noOffset = false)
    {
        if (fadeBeforeMovingThePlayer)
        {
            // Any exception from the fade or the event is logged and swallowed, so the awaiting
            // caller sees success. If FadeToBlack throws, the player is not moved and FinishFade
            // is skipped.
            try
            {
                await _appLoadingScreen.FadeToBlack(1f, 2f);
                _appEventService.TeleportButtonPressed(globalPosition, globalRotation, noOffset);
                await _appLoadingScreen.FinishFade(1f, 2f);
            }
            catch (Exception exception)
            {
                Log.Write(
                    $"Failed perform teleport with fade: {exception.Message}",
                    LogLevel.Error
                );
            }
        }
        else
        {
            _appEventService.TeleportButtonPressed(globalPosition, globalRotation, noOffset);
        }
    }
}
