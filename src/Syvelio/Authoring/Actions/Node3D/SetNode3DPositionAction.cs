using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Node3D;

/// <summary>
/// An action that sets a <see cref="Godot.Node3D"/>'s position.
/// </summary>
[GlobalClass]
public partial class SetNode3DPositionAction : SyvelioAction {
	/// <summary>
	/// Relative to the parent, so the same value lands elsewhere under another parent.
	/// </summary>
	[Export] private Godot.Node3D _node;
	[Export] private Vector3 _position;

	public override void _Ready() {
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _node);
	}

	public override void Perform() {
		_node.SetPosition(_position);
	}
}
