using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Collisions;

[GlobalClass]
public partial class EnableDisableCollisionShape3DAction : SyvelioAction
{
    /// <summary>
    /// CollisionShape3D to enable or disable
    /// </summary>
    [Export] private CollisionShape3D _collisionShape3D;
    /// <summary>
    /// Whether you want the collision to be enabled or disabled.
    /// </summary>
    [Export] private bool _enabled;

    public override void _Ready()
    {
        base._Ready();
        
        // This is asserted at ready because Perform sets a property on the shape without a null
        // check.
        AssertionExceptionCustom.AssertNotNull(this, _collisionShape3D);
    }

    public override void Perform()
    {
        // Godot's property means disabled, so this is inverted: _enabled true sets Disabled false.
        _collisionShape3D.Disabled = !_enabled;
    }
}
