/*
 * Drives a synchronised probe node that eases each frame toward either a hovered socket or its
 * resting point. AddHover and RemoveHover set TargetPoint. Socket and Desocket also change
 * IsSocketed and notify the socket resolved through ProbeHelper. _Process weighs TargetPoint,
 * IsSocketed, the socket's FollowProbeRestingPoint flag and a 300 ms post-desocket window to pick
 * the destination.
 */
using Godot;
using System.Collections.Generic;
using Syvelio.Foundation.Debug;
using AldaRia.scripts;
using Syvelio.Synchronisation;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Tools.Probes;

public partial class Probe : Node3D, ISynchronizable
{
	[ExportGroup("External")]
	[Export]
	private Node3D _ropeEnd;
	[Export]
	private Node3D _secondRopeEnd;
	[Export]
	//Where the probe should return to once desocket
	public Node3D _restingPoint;
	
	[ExportGroup("Internal")] 
	[Export] 
	private Rope3D _rope;
	[Export]
	private Rope3D _secondRope;
	
	[Export] 
	public ProbeColor Color;
	[Export] 
	public ProbeShape Shape;
	[Export] 
	public int Index;
	[Export]
	public bool RequiresSocketing = true;
	
	/// <summary>
	/// Milliseconds from Time.GetTicksMsec at the last Desocket; for example, a desocket at tick
	/// 1000 keeps the probe heading to its resting point until tick 1300.
	/// </summary>
	ulong _timeOfLastDesocket = 0;

	[Synchronize(false)]
	public NodePath TargetPoint { get; private set; } = new NodePath();

	[Synchronize(false)]
	public bool IsSocketed { get; private set; } = false;
	
	[Synchronize(false)]
	public bool PreventDesocketing { get; set; } = false;

	public override void _EnterTree()
	{
		AssertionExceptionCustom.AssertNotNull(this, _ropeEnd);
		AssertionExceptionCustom.AssertNotNull(this, _restingPoint);
		AssertionExceptionCustom.AssertNotNull(this, _rope);
		
		_rope.EndPoint = _ropeEnd;
		if(_secondRope != null)
		{
			AssertionExceptionCustom.AssertNotNull(this, _secondRopeEnd);
			_secondRope.EndPoint = _secondRopeEnd;
		}
		
		// TopLevel makes the transform independent of the parent, so the GlobalTransform written
		// in _Process isn't carried along by the parent's motion.
		TopLevel = true;
		SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
	}

	public override void _Process(double delta)
	{
		var time = Time.GetTicksMsec();
		bool recentlyDesocketed = _timeOfLastDesocket + 300 > time;
		
		Transform3D desiredLocation;
		// A socket is targeted only if it resolves, the 300 ms window has passed, and the probe is
		// either unsocketed or in a socket that doesn't set FollowProbeRestingPoint.
		if (ProbeHelper.TryGetSocket(this, TargetPoint, out var target) && (!target.FollowProbeRestingPoint || !IsSocketed) && !recentlyDesocketed) // This allows for TargetPoint = null...
		{
			desiredLocation = target.GlobalTransform;
		}
		else
		{
			desiredLocation = _restingPoint.GlobalTransform;
		}
		
		// Eases toward the destination each frame using delta and a rate of 18 rather than jumping
		// there.
		GlobalTransform = Math.SmoothTowards(GlobalTransform, desiredLocation, delta, 18f);
	}

	public void RemoveHover()
	{
		TargetPoint = new NodePath();
	}

	public void AddHover(NodePath socketPath)
	{
		TargetPoint = socketPath;
	}
	
	public void Socket(NodePath socketPath)
	{
		// IsSocketed is set before the socket is told, and the hover path is kept even when the
		// socket cannot be resolved.
		IsSocketed = true;
		AddHover(socketPath);
		if (ProbeHelper.TryGetSocket(this, socketPath, out var socket))
		{
			socket.Socket(this);
		}
	}

	public void Desocket()
	{
		if (ProbeHelper.TryGetSocket(this, this, out var socket))
		{
			socket.Desocket();
		}
		
		IsSocketed = false;
		// Starts the 300 ms window during which _Process ignores any target and returns to the
		// resting point.
		_timeOfLastDesocket = Time.GetTicksMsec();
		RemoveHover();
	}

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(Node3D.PropertyName.Visible, false, this);
	}
	
	public enum ProbeColor
	{
		None,
		Black,
		Blue,
		Green,
		Red,
	}

	public enum ProbeShape
	{
		None,
		Normal,
		Magnet,
		AlligatorClip,
		PowerCableHead,
		Bananstik,
	}
	
	public enum ProbeStep
	{
		None,
		P1_BottomRCD,
		P3,
		P7_1,
		P7_2,
		P4_1,
		P5_1,
		P5_1_part_1_2_UNUSED,
		P5_1_part_1_3_UNUSED,
		P5_1_part_2_1_UNUSED,
		P5_1_part_2_2_UNUSED,
		P5_Step_3_1_UNUSED,
		P5_Step_3_2_UNUSED,
		P5_Step_3_3_UNUSED,
		P5_PowerCable,
		P8_1IKMax,
		P8_2IKMin,
		P8_3_PowerCable,
		P4_2,
		P9,
		F0,
		P5_Ceiling,
		P5_1_part_2_3_UNUSED,
		P1_TopRCD,
		P8_4,
		F1_Plug,
		F1_Probes,
		F1_ClipsForResistance,
		P10_1_VoltageTest_BottomRCD,
		P10_2_IsolationTest_BottomRCD,
		P10_3_VoltageTest_TopRCD_UNUSED,
		P10_4_IsolationTest_TopRCD_UNUSED,
		P4_1_2,
		P4_1_3,
		P10_0_2,
	}
}
