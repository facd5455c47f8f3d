using System;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Lobby;

namespace Syvelio.App.LoadingScreen;

/// <summary>
/// Loading screen that supports VR devices.
/// The loading screen is being presented via a <see cref="MoveInFrontOfView" /> node<br />
/// In addition a simple quad will fade a black material to match the lifetime curve to prepare for loading.
/// The fade is required to prevent an abrupt change when we show the first frame.<br />
/// So now the fade quad is not only used in VR but also Desktop.
/// </summary>
public partial class LoadingScreenVr : LoadingScreen
{
    /// <summary>
    /// Checked in _Ready, so a missing assignment fails at startup instead of at first use.
    /// </summary>
    [Export] private MoveInFrontOfView _moveInFrontOfViewLoadingScreen = null!;

    private StandardMaterial3D _fadeMaterialInstance = null!;
    private StandardMaterial3D _loadingScreenMaterialInstance = null!;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _moveInFrontOfViewLoadingScreen);

        // Assumption first child is a meshInstance3D whose override material is a StandardMaterial3D
        if (GetChild<MeshInstance3D>(0)?.GetSurfaceOverrideMaterial(0) is not StandardMaterial3D fadeMaterialInstance)
        {
            // Thrown because SetAlphaFade writes to this material; without it every fade call
            // would fail later.
            throw new Exception(
                "Error in LoadingScreen setup. Expecting first child to be a mesh instance whose override material is a StandardMaterial3D");
        }

        _fadeMaterialInstance = fadeMaterialInstance;
        // Starts hidden; only ShowLoadingScreenVisual makes it visible.
        _moveInFrontOfViewLoadingScreen.Visible = false;

        // Runs last, so the fade material is cached and the visual hidden before the base setup
        // runs.
        base._Ready();
    }

    public override void SetAlphaFade(float currentFadeAlpha)
    {
        // Only alpha changes and the colour stays, so 0 is transparent and 1 is fully black.
        _fadeMaterialInstance.AlbedoColor =
            _fadeMaterialInstance.AlbedoColor with { A = currentFadeAlpha };
    }

    public void SetMainCameraOnMoveInFrontOfView(Camera3D camera)
    {
        _moveInFrontOfViewLoadingScreen.SetMainCamera(camera);
    }

    public void ForceUpdateMainCameraOnMoveInFrontOfView()
    {
        _moveInFrontOfViewLoadingScreen.ForceMoveInFrontOfViewInstantly();
    }

    public override void ShowLoadingScreenVisual(bool show)
    {
        _moveInFrontOfViewLoadingScreen.Visible = show;
    }
}
