/*
 * Shows or hides an assigned Node3D by writing the exported flag to its Visible property when the
 * action is performed.
 */
using Syvelio.Foundation.Debug;
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class SetNode3DVisibleAction: SyvelioAction
{
    [Export] private bool _visible;
    [Export] private Node3D _node;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _node);
    }

    public override void Perform()
    {
        // In Godot, hiding a Node3D also hides its children.
        _node.Visible = _visible;
    }
}
