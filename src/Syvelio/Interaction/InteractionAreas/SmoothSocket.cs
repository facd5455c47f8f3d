/*
 * Blends a socketed interactable into place: when an interactable is socketed, its global
 * transform is recorded and a timer resets, then each constrain call moves it from that transform
 * toward the socket's transform, with both values shared for synchronisation.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.InteractionAreas;

[GlobalClass]
public partial class SmoothSocket : Socket
{
	private Transform3D _onSocketTransform;
	private double _timer;

	public override void _Ready()
	{
		base._Ready();
		OnSocketInteractable += SocketValues;
	}

	private void SocketValues(Interactable interactable)
	{
		_onSocketTransform = interactable.GlobalTransform;
		_timer = 0.0;
	}

	public override void ConstrainInteractable(Interactable self, double delta)
	{
		_timer += delta;
		// Timer is clamped to 0–1, so the blend lasts one second; at 0.5 seconds the interactable
		// sits halfway and stays on the socket after 1.
		float v = (float)Mathf.Clamp(_timer, 0.0, 1.0);
		self.GlobalTransform = _onSocketTransform.InterpolateWith(GlobalTransform, v);
	}

	public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		foreach (SynchronizableProperty synchronizableProperty in base.GetSynchronizableProperties())
		{
			yield return synchronizableProperty;
		}

		yield return new SynchronizableProperty(PropertyName._onSocketTransform, false, this);
		// Appended after the base properties, so the inherited ones keep their order.
		yield return new SynchronizableProperty(PropertyName._timer, true, this);
	}
}
