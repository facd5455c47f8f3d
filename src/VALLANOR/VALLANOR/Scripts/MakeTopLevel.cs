/*
 * Sets the exported 3D node to top-level when ready, so its transform no longer follows its
 * parent's.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace VALLANOR.VALLANOR.Scripts
{
    [GlobalClass]
    public partial class MakeTopLevel : Node
    {
        [Export]private Node3D _nodeToMakeTopLevel;

        public override void _Ready()
        {
            base._Ready();
            
            _nodeToMakeTopLevel.TopLevel = true;
        }
    }
}
