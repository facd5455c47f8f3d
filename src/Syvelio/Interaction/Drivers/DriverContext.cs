using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactors;

namespace Syvelio.Interaction.Drivers;

/// <summary>
/// Base context for a driver step. Carries the interactor and the target the driver acts on,
/// plus the contact point the driver's anchor math should use.
/// </summary>
public abstract class DriverContext
{
    protected DriverContext(RemoteInteractor remoteInteractor, Interactable target, Vector3 hitPosition)
    {
        this.RemoteInteractor = remoteInteractor;
        this.Target = target;
        this.HitPosition = hitPosition;
    }

    public RemoteInteractor RemoteInteractor { get; }

    public Interactable Target { get; }

    /// <summary>
    /// This is the contact point of the interaction and may differ from the target's origin.
    /// </summary>
    public Vector3 HitPosition { get; }
}

/// <summary>
/// Context for drivers that run on a PC interactor. Carries the PC interactor reference, the camera anchor the
/// driver consumes, and a per-frame <c>MouseDelta</c>.
/// </summary>
public sealed class PcDriverContext : DriverContext
{
    public PcDriverContext(PcRayLocalInteractor interactor, RemoteInteractor remoteInteractor, Interactable target,
        Vector3 hitPosition, Node3D cameraAnchor)
        : base(remoteInteractor, target, hitPosition)
    {
        this.Interactor = interactor;
        this.CameraAnchor = cameraAnchor;
    }

    public PcRayLocalInteractor Interactor { get; }

    public Node3D CameraAnchor { get; }

    /// <summary>
    /// Per-frame relative mouse delta. Defaults to _Vector2.Zero_.
    /// </summary>
    public Vector2 MouseDelta { get; set; } = Vector2.Zero;
}

/// <summary>
/// Context for drivers that run on a VR/XR interactor. Carries the XR interactor reference.
/// </summary>
public sealed class VrDriverContext : DriverContext
{
    public VrDriverContext(XrDirectLocalInteractor interactor, RemoteInteractor remoteInteractor, Interactable target,
        Vector3 hitPosition)
        : base(remoteInteractor, target, hitPosition)
    {
        this.Interactor = interactor;
    }

    public XrDirectLocalInteractor Interactor { get; }
}
