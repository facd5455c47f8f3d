using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Node3D;

/// <summary>
/// A simple action to set the visibility of a node.
/// </summary>
[GlobalClass]
public partial class SetVisibleAction : SyvelioAction {
	[Export] private Godot.Node3D _node3D;
	[Export] private bool _shouldBeVisible;

	public override void _Ready() {
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _node3D);
	}

	public override void Perform() {
		// Visibility is inherited, so showing this node has no effect while a parent is hidden.
		_node3D.SetVisible(_shouldBeVisible);
	}
}
