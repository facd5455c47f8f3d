/*
 * Checks TeleportService. Only one teleport can be active at a time, and only its owner can finish
 * it. A valid finish raises OnValid and, when the controller flag is set, the teleport sound.
 * TeleportPlayer moves the player through the app event service, with a fade to black before and a
 * fade back after only on request. The stub loading screen and the move handler write to shared
 * logs, so the order of fades and moves can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using Syvelio.App;
using Syvelio.App.LoadingScreen;
using Syvelio.Foundation;
using Syvelio.Player.Common.Teleport;
using Syvelio.Sounds;
using Xunit;

namespace Syvelio.Tests.Player;

public class TeleportServiceTests
{
    /// <summary>
    /// Records each fade in Calls. When Fails is set, FadeToBlack returns a faulted task to drive
    /// the error path.
    /// </summary>
    private class LoadingScreen : IAppLoadingScreen
    {
        public readonly List<string> Calls = new();
        public bool Fails;
        public AppLoadingScreen.FadeState FadeState => AppLoadingScreen.FadeState.Clear;
        public Task FadeToBlack(float targetAlpha = 1, float fadeSpeed = IAppLoadingScreen.DefaultFadeSpeed)
        {
            Calls.Add("black");
            return Fails ? Task.FromException(new InvalidOperationException("fade")) : Task.CompletedTask;
        }
        public Task FinishFade(float startAlpha = 1, float fadeSpeed = IAppLoadingScreen.DefaultFadeSpeed)
        {
            Calls.Add("clear");
            return Task.CompletedTask;
        }
        public void SkipToBlackIfNeeded() { }
    }

    private readonly AppEventService _events = new();
    private readonly SoundEffectService _sounds = new();
    private readonly LoadingScreen _loadingScreen = new();
    private readonly TeleportService _service;
    private readonly List<string> _log = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with a fresh service and
    /// empty logs.
    /// </summary>
    public TeleportServiceTests()
    {
        _service = new TeleportService(_events, _loadingScreen, _sounds);
        _service.OnValid += (to, noOffset) => _log.Add($"valid {to.X} {noOffset}");
        _sounds.OnPlayPlayerControllerInvokedTeleport += () => _log.Add("sound");
        // The move handler writes to both logs, so Calls shows the move between the two fades.
        _events.OnTeleportButtonPressed += (position, _, _) =>
        {
            _log.Add($"moved {position.X}");
            _loadingScreen.Calls.Add("moved");
        };
    }

    [Fact]
    public void OnlyTheOwnerOfTheActiveTeleportCanFinishIt()
    {
        object owner = new(), other = new();

        Assert.True(_service.Start(owner));
        Assert.False(_service.Start(other));
        // A finish from a non-owner is ignored and the teleport stays held, so "other" still
        // cannot start one.
        _service.Finish(other, new Vector3(9, 0, 0));
        Assert.Empty(_log);
        Assert.False(_service.Start(other));

        // With all flags true, OnValid gets x = 2 with noOffset true and then the sound plays. The
        // finish frees the teleport, so "other" can now start.
        _service.Finish(owner, new Vector3(2, 0, 0), true, true, true);
        Assert.Equal(new[] { "valid 2 True", "sound" }, _log);
        Assert.True(_service.Start(other));
    }

    [Fact]
    public void AnInvalidFinishFreesTheTeleportWithoutMovingThePlayer()
    {
        object owner = new();
        _service.Start(owner);

        // Because isValid is false, neither OnValid nor the sound fires, even with the controller
        // flag set, yet the teleport is still released.
        _service.Finish(owner, Vector3.One, isValid: false, isTeleportPlayerControllerInvoked: true);

        Assert.Empty(_log);
        Assert.True(_service.Start(new object()));
    }

    [Fact]
    public async Task TeleportPlayerMovesBetweenTheFadesOnlyWhenAskedAndSurvivesAFailedFade()
    {
        // Without the fade flag only the move happens, with no fade calls.
        await _service.TeleportPlayer(new Vector3(1, 0, 0), Vector3.Zero);
        Assert.Equal(new[] { "moved" }, _loadingScreen.Calls);

        _loadingScreen.Calls.Clear();
        await _service.TeleportPlayer(new Vector3(2, 0, 0), Vector3.Zero, fadeBeforeMovingThePlayer: true);
        Assert.Equal(new[] { "black", "moved", "clear" }, _loadingScreen.Calls);

        _loadingScreen.Calls.Clear();
        _loadingScreen.Fails = true;
        // The faulted fade stops both the move and FinishFade. The error is logged rather than
        // thrown, so the await completes.
        await _service.TeleportPlayer(new Vector3(3, 0, 0), Vector3.Zero, fadeBeforeMovingThePlayer: true);
        Assert.Equal(new[] { "black" }, _loadingScreen.Calls);
        lock (RecordingConsole.Instance.Lines)
            Assert.Contains("error: Failed perform teleport with fade: fade", RecordingConsole.Instance.Lines);
    }
}
