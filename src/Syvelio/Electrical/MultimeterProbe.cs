/*
 * Tracks which electrical pin a multimeter probe touches, its mode and two verification flags, and
 * reads that pin's voltage on demand. The pin is kept as a node path and looked up from the scene
 * root on every access, so a pin that is gone reads as none. _Ready hands all four fields, the
 * path included, to the synchronizer.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Synchronisation;

namespace Syvelio.Electrical;

public partial class MultimeterProbe : Node, ISynchronizable
{
	[Export] public MultimeterMode CurrentMode;
	[Export] private NodePath? _connectedPinPath;
	[Export] public bool AcVerified = false;
	[Export] public bool DcVerified = false;

	public ElectricalPin? ConnectedPin =>
		_connectedPinPath != null ? GetTree().Root.GetNodeOrNull<ElectricalPin>(_connectedPinPath) : null;

	public override void _Ready()
	{
		base._Ready();

		this.CreateSynchronizer(GetSynchronizableProperties());
	}

	public void ConnectTo(NodePath pinPath)
	{
		_connectedPinPath = pinPath;
	}

	public void Disconnect()
	{
		_connectedPinPath = null;
	}

	public float ReadVoltage()
	{
		// Yields 0 when no path is set or the path no longer resolves to an ElectricalPin.
		return ConnectedPin?.Voltage ?? 0f;
	}

	public void ResetVerification()
	{
		AcVerified = false;
		DcVerified = false;
	}

	#region ISynchronizable

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(nameof(CurrentMode), false, this);
		yield return new SynchronizableProperty(nameof(AcVerified), false, this);
		yield return new SynchronizableProperty(nameof(DcVerified), false, this);
		yield return new SynchronizableProperty(nameof(_connectedPinPath), false, this);
	}

	#endregion
}
