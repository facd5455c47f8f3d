/*
 * Moves one Node3D onto another by copying the source node's global transform (position, rotation
 * and scale) onto the target each time the action is performed.
 */
using Syvelio.Foundation.Debug;
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class SetNode3DTransformFromOtherTransform: SyvelioAction
{
    [Export] private Node3D _nodeToSet;
    [Export] private Node3D _nodeToGet;
    
    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _nodeToSet);
        AssertionExceptionCustom.AssertNotNull(this, _nodeToGet);   
    }
    
    public override void Perform()
    {
        // Uses global transforms so the two nodes line up in world space even when their parents
        // differ.
        _nodeToSet.GlobalTransform = _nodeToGet.GlobalTransform;
    }
}
