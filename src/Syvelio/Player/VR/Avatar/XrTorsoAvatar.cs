using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Player.VR.Avatar;

/// <summary>
/// Simple body for an XR rig which handles yawing the torso based on
/// direction of the head.
/// </summary>
public partial class XrTorsoAvatar : Node3D
{
    [Export] private Node3D _head = null!;
    [Export] private Vector3 _bodyOffset = new(0, 0, 0);

    public override void _Process(double delta)
    {
        // The head is the position and the direction we will work with.
        AssertionExceptionCustom.AssertNotNull(this, _head);
        var headTransform = _head.GlobalTransform;
        // Only the horizontal part of the head's Z axis sets the yaw, so looking up or down never
        // tilts the body.
        var bodyDirection = headTransform.Basis.Z;
        bodyDirection.Y = 0;

        // Looking almost straight up or down leaves almost no horizontal component; the head's Y
        // axis, flattened and flipped by pitch sign, then gives the facing instead.
        if (bodyDirection.LengthSquared() < 0.01f)
        {
            var fallbackDir = headTransform.Basis.Y;
            fallbackDir.Y = 0;
            bodyDirection =
                headTransform.Basis.Z.Y < 0 ? fallbackDir : -fallbackDir;
        }

        bodyDirection = bodyDirection.Normalized();

        // Atan2(X, Z) is the yaw about Up that maps +Z onto the direction; for example a direction
        // of (1, 0, 0) gives 90 degrees.
        var yawRot =
            new Basis(
                Vector3.Up,
                Mathf.Atan2(bodyDirection.X, bodyDirection.Z));

        // By computing _bodyOffset in "yawspace" we don't really need to worry
        // about the head's rotation or position, so long as we keep the body
        // level.
        var errorDelta = yawRot * new Vector3(_bodyOffset.X, 0, _bodyOffset.Z);
        // The vertical offset is added after rotating so it stays straight down or up whatever the
        // yaw.
        errorDelta.Y += _bodyOffset.Y;

        GlobalTransform =
            new Transform3D(yawRot, headTransform.Origin + errorDelta);
    }
}
