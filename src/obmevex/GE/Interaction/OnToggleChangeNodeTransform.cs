/*
 * Moves and rotates a node when the toggle changes, using position and rotation captured in _Ready
 * as the off state. _isInitialized stops the IsOnState setter from applying offsets before those
 * baselines exist.
 */
namespace obmevex.GE.Interaction;

using Syvelio.Foundation.Debug;
using Godot;

public partial class OnToggleChangeNodeTransform : Toggle {

	/// <summary>
	/// Node to move when toggled
	/// </summary>
	[Export] 
	private Node3D? _node3DToMove;

	[Export]
	public Vector3 Offset = Vector3.Back;

	[Export]
	public Vector3 RotationalOffset = Vector3.Back;
	
	private Vector3 _initialPosition;
	private Vector3 _initialRotation;
	
	private bool _isInitialized;

	public override void _Ready() {
		
		AssertionExceptionCustom.AssertNotNull(this, _node3DToMove);
		
		// The baselines are captured and the flag is set before base._Ready, so any state change
		// made after that point uses the real starting transform.
		_initialPosition = _node3DToMove.Position;
		_initialRotation = _node3DToMove.RotationDegrees;

		_isInitialized = true;
		
		base._Ready();
		
		UpdateTransformOrigin();
	}

	public override bool IsOnState {
		get => IsOn; 
		set {

			if (IsOn == value) {
				return;
			}
			
			IsOn = value;

			if (IsInstanceValid(_node3DToMove) && _isInitialized) {
				UpdateTransformOrigin();
			}
		} 
	}

	private void UpdateTransformOrigin() {
		AssertionExceptionCustom.AssertNotNull(this, _node3DToMove);
		// For example, from (0,0,0) with Offset Back, the on state puts the node at (0,0,1), and
		// the off state restores the captured values exactly.
		_node3DToMove.Transform = _node3DToMove.Transform with {Origin = IsOn ? _initialPosition + Offset : _initialPosition};
		_node3DToMove.RotationDegrees = IsOn ? _initialRotation + RotationalOffset : _initialRotation;
	}
}
