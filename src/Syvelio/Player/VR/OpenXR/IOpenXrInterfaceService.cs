/*
 * Declares a holder for a Godot OpenXRInterface, set through RegisterInterface and read back as
 * InterfaceOrNull.
 */
using Godot;

namespace Syvelio.Player.VR.OpenXR;

public interface IOpenXrInterfaceService
{
    OpenXRInterface InterfaceOrNull { get; }
    void RegisterInterface(OpenXRInterface @interface);
}
