using System;
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Node3D;

/// <summary>
/// An action that sets a node's Node3D.Rotation property (relative to its parent) as a Euler angle.
/// </summary>
[GlobalClass]
public partial class SetNode3DRotationAction : SyvelioAction {
	[Export] private Godot.Node3D _node;
	/// <summary>
	/// Stored in radians while the editor shows degrees; or_greater and or_less allow angles beyond
	/// ±360.
	/// </summary>
	[Export(PropertyHint.Range, "-360,360,0.1,or_greater,or_less,radians")] private Vector3 _eulerAngles;

	public override void _Ready() {
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _node);
	}

	public override void Perform() {
		_node.SetRotation(_eulerAngles);
	}
}
