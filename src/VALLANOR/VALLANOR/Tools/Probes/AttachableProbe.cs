/*
 * Moves an interactable probe onto an attachment point from the installation tester and keeps it
 * there. SetAttachment snaps the rotation, tweens the position over 0.3 seconds and turns on
 * per-frame processing. Once that tween stops, _Process copies the point's global transform every
 * frame. ClearAttachment restores the transform captured on entering the tree and stops following.
 */
using VALLANOR.VALLANOR.Tools.Installationtester;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;

namespace VALLANOR.VALLANOR.Tools.Probes;

[GlobalClass]
public partial class AttachableProbe : Interactable
{
	[Export] InstallationTester _installationTester;
	Transform3D _originalTransform;
	Node3D _attachmentPoint;
	ulong _timeOfAttachment = 0;
	Tween _tween;

	public override void _EnterTree()
	{
		base._EnterTree();
		AssertionExceptionCustom.AssertNotNull(this, _installationTester);
		
		// Captured once here, this is the transform ClearAttachment returns to.
		_originalTransform = Transform;
		
		SetProcess(false);
	}

	public override void _Process(double delta)
	{
		base._Process(delta);
		FollowAttachmentPoint();
	}

	public void SetAttachment(int attachmentIndex)
	{
		_attachmentPoint = _installationTester.GetProbeAttachmentPoint(attachmentIndex);
		AssertionExceptionCustom.AssertNotNull(this, _attachmentPoint);

		_tween = CreateTween();
		// Tweener steps run in sequence, so this zero-length rotation snap completes before the
		// 0.3 second position move starts.
		_tween.TweenProperty(this, "rotation", _attachmentPoint.GlobalRotation, 0);
		_tween.TweenProperty(this, "position", _attachmentPoint.GlobalPosition, 0.3);
		
		SetProcess(true);
	}

	public void ClearAttachment()
	{
		Transform = _originalTransform;
		SetProcess(false);
	}

	private void FollowAttachmentPoint()
	{
		if (!GodotObject.IsInstanceValid(_attachmentPoint))
		{
			Log.Write("AttachableProbe: attachment point not found", LogLevel.Error);
			return;
		}
		
		AssertionExceptionCustom.AssertNotNull(this, _tween);
		// Following waits for the tween to finish so the per-frame copy doesn't fight the
		// movement.
		if (_tween.IsRunning())
		{
			return;
		}
		
		// If the tween has stopped, we can now freely set the global transform
		GlobalTransform = _attachmentPoint.GlobalTransform;
	}
}
