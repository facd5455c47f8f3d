namespace Syvelio.Player.VR.OpenXR;

/// <summary>
/// These will be consumed in SyvelioOpenXrRuntimeEventBroadcaster
/// For ref: https://docs.godotengine.org/en/4.2/tutorials/xr/openxr_states.html
/// </summary>
public interface IOpenXrRuntimeEventConsumer
{
    /// <summary>
    /// Callbacks for OpenXR session states, in the order a session normally goes through them.
    /// </summary>
    void OnSessionBegun();
    void OnSessionVisible();
    void OnSessionFocussed();
    void OnSessionStopping();
    void OnPoseReCentered();
}
