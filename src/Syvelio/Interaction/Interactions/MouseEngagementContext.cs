using Godot;

namespace Syvelio.Interaction.Interactions;

/// <summary>
/// Per-engagement input snapshot for a mouse interactor's <i>player</i> — the desktop
/// counterpart of <see cref="Syvelio.Interaction.Drivers.VrDriverContext"/>.
/// </summary>
public readonly struct MouseEngagementContext
{
    /// <summary>
    /// Where on the target the press landed at engage, relative to the target.
    /// Zero for carry / press-and-hold engages.
    /// </summary>
    public Vector3 GrabLocalAtEngagement { get; init; }

    /// <summary>
    /// <c>+1</c> (wheel up) / <c>-1</c> (wheel down) for a scroll-initiated engage, else
    /// <c>0</c>.
    /// </summary>
    public float ScrollSign { get; init; }

    /// <summary>
    /// <c>true</c> for an edge-triggered engage (LMB / wheel); <c>false</c> for a held command.
    /// </summary>
    public bool IsEdgeOn { get; init; }
}
