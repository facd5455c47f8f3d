using System;
using Godot;
using Syvelio.Foundation.Observability;

namespace Syvelio.Player.VR.OpenXR;

/// <summary>
/// Starts rendering through OpenXR, as in https://docs.godotengine.org/en/4.2/tutorials/xr/setting_up_xr.html.
/// </summary>
public static class XrBootstrapUtility
{
    /// <summary>
    /// Quits the app when the OpenXR interface is absent or not initialized (no runtime or headset).
    /// Otherwise renders the root viewport in XR without vsync, registers the interface in the service and
    /// hands the runtime's session events to the consumer made by the factory.
    /// </summary>
    public static void InitializeOpenXrOrQuit(SceneTree tree,
        Func<OpenXRInterface, IOpenXrRuntimeEventConsumer> eventConsumerFactory,
        IOpenXrInterfaceService openXrInterfaceService)
    {
        if (XRServer.FindInterface("OpenXR") is not OpenXRInterface xr || !xr.IsInitialized())
        {
            Log.Write("OpenXR is not initialized, please check if your headset is connected", LogLevel.Error);
            tree.Quit(1);
            return;
        }

        tree.Root.UseXR = true;
        // The XR runtime paces frames itself.
        DisplayServer.WindowSetVsyncMode(DisplayServer.VSyncMode.Disabled);
        openXrInterfaceService.RegisterInterface(xr);

        var consumer = eventConsumerFactory(xr);
        xr.SessionBegun += consumer.OnSessionBegun;
        xr.SessionVisible += consumer.OnSessionVisible;
        xr.SessionFocussed += consumer.OnSessionFocussed;
        xr.SessionStopping += consumer.OnSessionStopping;
        xr.PoseRecentered += consumer.OnPoseReCentered;
    }
}
