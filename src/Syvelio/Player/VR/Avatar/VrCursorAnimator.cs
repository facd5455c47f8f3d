using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;

namespace Syvelio.Player.VR.Avatar;
public partial class VrCursorAnimator : Node3D
{
    [Export(PropertyHint.Range, "0,0.9")]
    private float _smoothing = 0.75f;

    [Export]
    private Node3D _center;

    [Export]
    private Vector3 _idlePosition;

    [Export]
    private Vector3 _hoverPosition;

    [Export]
    private Vector3 _activePosition;

    private Vector3 _targetPosition;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _center);

        SetActivation(0f);
        // Snap to idle so the cursor does not glide in at start.
        _center.Position = _targetPosition;
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        AssertionExceptionCustom.AssertNotNull(this, _center);

        // Each frame covers 1 - _smoothing of the remaining gap, so 0.75 moves a quarter of it and
        // the 0.9 cap keeps at least a tenth.
        _center.Position = _center.Position.Lerp(_targetPosition, 1 - _smoothing);
    }

    /// <param name="amount">The factor that determines how close the cursor should be to _idlePosition or _hoverPosition </param>
    /// <param name="isActive">If the cursor is active, the position is set to _activePosition</param>
    public void SetActivation(float amount, bool isActive = false)
    {
        // Active ignores amount; 0 gives idle, 1 gives hover.
        _targetPosition = isActive ? _activePosition : _idlePosition.Lerp(_hoverPosition, amount);
    }
}
