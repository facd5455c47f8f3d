using Godot;

namespace Syvelio.Player.VR.OpenXR;

/// <summary>
/// Holds the OpenXR interface that <see cref="XrBootstrapUtility.InitializeOpenXrOrQuit"/> started.
/// </summary>
public class OpenXrInterfaceService : IOpenXrInterfaceService
{
    public OpenXRInterface InterfaceOrNull { get; private set; } = null!;

    public void RegisterInterface(OpenXRInterface @interface)
    {
        InterfaceOrNull = @interface;
    }
}
