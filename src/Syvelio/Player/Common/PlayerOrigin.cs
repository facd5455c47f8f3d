/*
 * Moves and turns the local player's origin in response to app events. Scenario or lobby loads and
 * resets return it to the spawn point; teleport requests move it to a given pose or to a random
 * node of a spawn point group; nudges add yaw. In XR the origin itself is rotated and tracking is
 * recentred on the headset, otherwise only the camera node turns. Every move goes through the
 * teleport service. Group teleports and nudges run behind a loading-screen fade.
 */
using System;
using Godot;
using Syvelio.App;
using Syvelio.App.LoadingScreen;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common.Teleport;

namespace Syvelio.Player.Common;

public partial class PlayerOrigin : Node3D
{
    [Export] private Node3D _camera;

    /// <summary>
    /// This is a partial fade to 0.8 alpha by default instead of full black, so a rotation nudge is
    /// softened rather than hidden.
    /// </summary>
    [Export] private float _targetAlphaWhenRotating = 0.8f;
    [Export] private float _fadeSpeedWhenRotating = 4f;

    private ILocalPlayerInfoService _localPlayerInfoService;
    private ILocalPlayerService _localPlayerService;
    private IAppLoadingScreen _loadingScreen;

    public override void _Ready()
    {
        var appEventService = AppServiceLocator.Get<IAppEventService>();
        appEventService.OnResetToStart += ResetToStart;

        appEventService.OnScenarioLoaded += OnPlayerJoinSessionOrLobby;
        appEventService.OnLobbyLoaded += OnPlayerJoinSessionOrLobby;
        appEventService.OnTeleportButtonPressed += OnTeleportButtonPressed;
        appEventService.OnTeleportToSpawnPointGroupInCurrentRoom += OnTeleportToSpawnPointGroup;
        appEventService.OnRotationNudgeIntent += OnRotationNudgeIntent;

        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
        _loadingScreen = AppServiceLocator.Get<IAppLoadingScreen>();

        // The camera is handed over only when the loading screen is the VR variant and the
        // exported node really is a Camera3D.
        if (_localPlayerService.LoadingScreen is LoadingScreenVr loadingScreenVr && _camera is Camera3D camera)
        {
            loadingScreenVr.SetMainCameraOnMoveInFrontOfView(camera);
        }
    }

    public override void _ExitTree()
    {
        // This mirrors every subscription made in _Ready, so the event service keeps no handlers
        // for this node once it has left the tree.
        var appEventService = AppServiceLocator.Get<IAppEventService>();
        appEventService.OnResetToStart -= ResetToStart;

        appEventService.OnScenarioLoaded -= OnPlayerJoinSessionOrLobby;
        appEventService.OnLobbyLoaded -= OnPlayerJoinSessionOrLobby;
        appEventService.OnTeleportButtonPressed -= OnTeleportButtonPressed;
        appEventService.OnTeleportToSpawnPointGroupInCurrentRoom -= OnTeleportToSpawnPointGroup;
        appEventService.OnRotationNudgeIntent -= OnRotationNudgeIntent;
    }

    private void OnPlayerJoinSessionOrLobby()
    {
        ResetPlayerTransform();

        // This runs after the reset so the VR loading screen repositions against the camera's new
        // place.
        if (_localPlayerService.LoadingScreen is LoadingScreenVr loadingScreenVr)
        {
            loadingScreenVr.ForceUpdateMainCameraOnMoveInFrontOfView();
        }
    }

    private void ResetToStart()
    {
        ResetPlayerTransform();
    }

    private void ResetPlayerTransform()
    {
        // The result is ignored. With no spawn point, both calls fall back to Vector3.Zero, which
        // puts the player at the world origin with zero rotation.
        _localPlayerInfoService.TryGetSpawnPoint(out var spawnPoint);
        SetPlayerRotation(spawnPoint?.GlobalRotation ?? Vector3.Zero);
        TeleportToPosition(spawnPoint?.GlobalPosition ?? Vector3.Zero);
    }

    private void OnTeleportButtonPressed(Vector3 globalPosition, Vector3 globalRotation, bool noOffset = false)
    {
        SetPlayerRotation(globalRotation);
        TeleportToPosition(globalPosition, noOffset);
    }

    private async void OnTeleportToSpawnPointGroup(StringName spawnPointGroup)
    {
        // Any fade state other than Clear drops the request, so a second fade is not started over
        // one in progress.
        if (_loadingScreen.FadeState != Syvelio.App.LoadingScreen.AppLoadingScreen.FadeState.Clear)
        {
            return;
        }

        // Awaiting keeps the order fixed: the screen reaches black, the move happens, then the
        // fade clears.
        await _loadingScreen.FadeToBlack(1f, 2f);
        TeleportToSpawnPointGroup(spawnPointGroup);
        await _loadingScreen.FinishFade(1f, 2f);
    }

    private async void OnRotationNudgeIntent(float degrees)
    {
        if (_loadingScreen.FadeState != Syvelio.App.LoadingScreen.AppLoadingScreen.FadeState.Clear)
        {
            return;
        }

        await _loadingScreen.FadeToBlack(_targetAlphaWhenRotating, _fadeSpeedWhenRotating);
        SetPlayerRotationRelative(degrees);
        await _loadingScreen.FinishFade(_targetAlphaWhenRotating, _fadeSpeedWhenRotating);
    }

    private void TeleportToSpawnPointGroup(StringName spawnPointGroup)
    {
        var spawnPoints = GetTree().GetNodesInGroup(spawnPointGroup);
        if (spawnPoints.Count == 0)
        {
            // An empty group throws here instead of letting RandiRange(0, -1) pick an index.
            throw new InvalidOperationException(
                $"Tried to teleport to a spawn point group \"{spawnPointGroup}\", but there were no spawn points in the group.");
        }

        var rng = new RandomNumberGenerator();
        // RandiRange includes both ends, so three spawn points give index 0, 1 or 2.
        var spawnPoint = spawnPoints[rng.RandiRange(0, spawnPoints.Count - 1)];
        if (spawnPoint is not Node3D spawnPoint3D)
        {
            throw new InvalidOperationException($"The spawn point {spawnPoint.Name} is not a Node3D");
        }

        // Only the position is taken from the chosen node; the current rotation is kept, unlike
        // ResetPlayerTransform.
        TeleportToPosition(spawnPoint3D.GlobalPosition);
    }

    private void SetPlayerRotation(Vector3 rotation)
    {
        AssertionExceptionCustom.AssertNotNull(this, _camera);

        if (GetViewport().UseXR)
        {
            GlobalRotation = rotation;
            // After the origin turns, the headset's own yaw is reset while its tilt is kept, so
            // the view faces the requested rotation.
            XRServer.CenterOnHmd(XRServer.RotationMode.ResetButKeepTilt, true);
        }
        else
        {
            _camera.GlobalRotation = rotation;
        }
    }

    private void SetPlayerRotationRelative(float degrees)
    {
        AssertionExceptionCustom.AssertNotNull(this, _camera);

        if (GetViewport().UseXR)
        {
            // Degrees are converted for RotateY. For example, 90 becomes about 1.571 radians
            // around the local Y axis.
            RotateY(Mathf.DegToRad(degrees));
            // DontResetRotation keeps the yaw just added while recentring.
            XRServer.CenterOnHmd(XRServer.RotationMode.DontResetRotation, true);
        }
        else
        {
            _camera.RotateY(Mathf.DegToRad(degrees));
        }
    }

    private void TeleportToPosition(Vector3 position, bool noOffset = false)
    {
        var teleportService = AppServiceLocator.Get<ITeleportService>();
        // Start has to come before Finish. Finish gets the target position and the caller's
        // noOffset, together with fixed true and false flags.
        teleportService.Start(this);
        teleportService.Finish(this, position, true, noOffset, false);
    }
}
