using Godot;
using Syvelio.Foundation.Observability;

namespace Syvelio.Player.VR.OpenXR;

/// <summary>
/// The app's answer to the OpenXR session states: the highest display refresh rate up to a maximum (the
/// physics rate may follow it), the tree paused while the app is visible without focus, and recentering on
/// the headset when the user asks the runtime for it.
/// </summary>
public class DefaultOpenXrRuntimeEventConsumer : IOpenXrRuntimeEventConsumer
{
    private readonly OpenXRInterface _xr;
    private readonly int _maxRefreshRate;
    private readonly bool _matchPhysicsRate;
    private bool _isFocussed;

    public DefaultOpenXrRuntimeEventConsumer(OpenXRInterface xr, int maxRefreshRate, bool matchPhysicsRate)
    {
        _xr = xr;
        _maxRefreshRate = maxRefreshRate;
        _matchPhysicsRate = matchPhysicsRate;
    }

    public void OnSessionBegun()
    {
        var currentRate = _xr.DisplayRefreshRate;
        var newRate = currentRate;
        foreach (var rate in _xr.GetAvailableDisplayRefreshRates())
        {
            var value = rate.AsSingle();
            if (value > newRate && value <= _maxRefreshRate)
            {
                newRate = value;
            }
        }

        if (newRate != currentRate)
        {
            Log.Write($"OpenXR: setting refresh rate to {newRate}");
            _xr.DisplayRefreshRate = newRate;
        }

        if (_matchPhysicsRate && newRate > 0)
        {
            Engine.PhysicsTicksPerSecond = Mathf.RoundToInt(newRate);
        }
    }

    /// <summary>
    /// Visible without focus: the runtime shows its own UI over the app, so the game pauses.
    /// </summary>
    public void OnSessionVisible()
    {
        if (!_isFocussed) return;
        _isFocussed = false;
        SetPaused(true);
    }

    public void OnSessionFocussed()
    {
        _isFocussed = true;
        SetPaused(false);
    }

    public void OnSessionStopping()
    {
        Log.Write("OpenXR session is stopping");
    }

    public void OnPoseReCentered()
    {
        XRServer.CenterOnHmd(XRServer.RotationMode.ResetButKeepTilt, true);
    }

    private static void SetPaused(bool paused)
    {
        if (Engine.GetMainLoop() is SceneTree tree)
        {
            tree.Paused = paused;
        }
    }
}
