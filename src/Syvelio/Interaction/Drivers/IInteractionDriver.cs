using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Interaction.Drivers;

/// <summary>
/// Drives one interaction from engage to release.
/// </summary>
public interface IInteractionDriver {
    void OnEngage();                   // call once when a hand grabs
    void Tick(double delta);           // called every Update()
    /// <summary>
    /// The return value tells the caller whether the driver handled the input.
    /// </summary>
    bool OnInput(InputActionTypes action, bool pressed);  // called each frame with current button-state
    void OnDisengage();                // call once when released (optional)
    IActionTooltips DesiredTooltips { get; }
}
