using System.Collections.Generic;
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Interactions;

[GlobalClass]
public partial class LinearDriveInteraction : DriveInteraction
{
	[Export] Vector3 _lineExtent = new(2, 0, 0);
	Vector3 _lineOrigin;

	public void SetLineOrigin(Vector3 lineOrigin)
	{
		_lineOrigin = lineOrigin;
	}

	/// <summary>
	/// Change the length and direction of the interaction's line. It is in local space relative to the interactable as defined in the inspector, not the interactable's current position after it has moved.
	/// </summary>
	/// <param name="scaleProgressToRetainMovedDistance">When true the progress will be changed to preserve the distance the object has moved, changing its position along the new line.</param>
	public void SetLineExtent(Vector3 lineExtent, bool scaleProgressToRetainMovedDistance)
	{
		if (scaleProgressToRetainMovedDistance)
		{
			// Keeps the world distance moved unchanged: progress 0.5 on a line of length 2
			// (distance 1) becomes 0.25 on a line of length 4. A zero-length new extent divides by
			// zero here.
			ProgressPredictedOrServer *= _lineExtent.Length() / lineExtent.Length();
		}
		_lineExtent = lineExtent;
	}

	public override void InteractionInitialize(Interactable self)
	{
		base.InteractionInitialize(self);

		// The line starts wherever the node sits when initialized, so the exported extent is
		// relative to the editor position rather than any later one.
		_lineOrigin = self.Position;
		// Places the object at its starting progress, so a nonzero initial progress shows without
		// waiting for the first ApplyValues.
		self.Position += _lineExtent * ProgressPredictedOrServer;
	}

	public override void ApplyMouseDelta(Interactable self, RemoteInteractor interactor, Vector2 mouseDelta, MouseEngagementContext context)
	{
		// The line's direction in world space
		Vector3 lineWorldSpace = self.GlobalTransform.Basis * _lineExtent;
		if (lineWorldSpace.LengthSquared() < Mathf.Epsilon) return;

		// We only operate in the camera's space
		Basis cameraBasis = interactor.GlobalTransform.Basis;

		// Project the world-space line onto the camera's screen plane
		Vector3 lineN = lineWorldSpace.Normalized();

		// We only care about the X (Right) and Y (Up) components of the camera basis
		Vector2 projectedLine = new(lineN.Dot(cameraBasis.X), lineN.Dot(cameraBasis.Y));

		// If the line is pointing directly at the camera (Z-axis alignment), it can't be moved by mouse
		if (projectedLine.LengthSquared() < Mathf.Epsilon) return;
		// Normalizing means screen speed depends only on pixels moved, not on how foreshortened
		// the line looks from this camera.
		projectedLine = projectedLine.Normalized();

		// Flip Mouse Y (Godot Screen Y is Down, Camera Up is +Y)
		Vector2 mouseScreenSpace = new(mouseDelta.X, -mouseDelta.Y);

		// Calculate "Work" done by the mouse in the screen plane
		// How much of the mouse move actually aligns with the line's visual direction?
		float deltaIn2D = mouseScreenSpace.Dot(projectedLine);

		// Apply to progress
		interactor.ManipulateProgress = Mathf.Clamp(interactor.ManipulateProgress + (deltaIn2D * MouseProgressPerPixel), 0f, 1f);
	}

	public override void ApplyHandDelta(Interactable self, RemoteInteractor interactor, Transform3D previousHandPose, Transform3D currentHandPose)
	{
		Vector3 lineWorldSpace = self.GlobalTransform.Basis * _lineExtent;
		float lineLenSq = lineWorldSpace.LengthSquared();
		if (lineLenSq < Mathf.Epsilon) return;

		// Movement of the hand in world space
		Vector3 handMotion = currentHandPose.Origin - previousHandPose.Origin;

		// Project hand motion onto the line direction (Dot product) and divide by the squared length to get the change in progress
		float travelDistance = handMotion.Dot(lineWorldSpace) / lineLenSq;

		// Apply to progress
		interactor.ManipulateProgress = Mathf.Clamp(interactor.ManipulateProgress + travelDistance, 0f, 1f);
	}

	public override void ApplyValues(Interactable self, double delta)
	{
		// Predicted values are discarded whenever this instance is not predicting, so the position
		// follows the shared progress.
		if (!self.IsPredicting)
		{
			ResetPredictedValues();
		}

		self.Position = _lineOrigin + _lineExtent * GetInterpolatedProgress(self);
	}

	public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		foreach (SynchronizableProperty property in base.GetSynchronizableProperties())
		{
			yield return property;
		}

		// Origin and extent are shared so every peer places the object on the same line after
		// SetLineOrigin or SetLineExtent.
		yield return new SynchronizableProperty(PropertyName._lineExtent, false, this);
		yield return new SynchronizableProperty(PropertyName._lineOrigin, false, this);
	}
}
