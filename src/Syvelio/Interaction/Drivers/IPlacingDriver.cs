/*
 * Reports whether a driver is currently in placing mode.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.Interaction.Drivers;

public interface IPlacingDriver {
    bool IsPlacing { get; }
}
