/*
 * Gives a wire its color from the enclosing WireSpool and swaps its rope material between a
 * per-wire colored copy and a shared highlight material. It listens to both of its EltavleWireEnd
 * children. When an end is socketed or desocketed, it matches that end against the rope's start
 * and end points and sets or clears the matching socket on the rope. Highlight(false) restores the
 * color by running Setup again with the stored color.
 */
using System;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Utilities;
using Godot;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class EltavleWire : Node3D
{
	public enum EltavleWireColor
	{
		Blue,
		Green,
		Brown,
		Black,
		Gray,
		Red
	}
	
	
	/// <summary>
	/// Rope whose start/end points are compared against the wire ends and whose MaterialOverride
	/// carries the color.
	/// </summary>
	[Export] private VallanorRope3D _vallanorRope3D = null!;
	[Export] private Material _normalMaterial = null!;
	[Export] private Material _highlightMaterial = null!;
	[Export] private EltavleWireEnd _eltavleWireEndFirst = null!;
	[Export] private EltavleWireEnd _eltavleWireEndSecond = null!;
	/// <summary>
	/// Kept so Highlight(false) can rebuild the colored material after the highlight is removed.
	/// </summary>
	private EltavleWireColor _color;
	
	public override void _Ready()
	{
		base._Ready();

		this.AssertNotNull(_vallanorRope3D);
		this.AssertNotNull(_normalMaterial);
		this.AssertNotNull(_highlightMaterial);
		
		this.AssertNotNull(_eltavleWireEndFirst);
		this.AssertNotNull(_eltavleWireEndSecond);

		// Setup runs in _Ready, so the wire must sit below a WireSpool when it enters the tree.
		var parentWireSpool = this.GetParentOfType<WireSpool>();
		
		
		Setup(parentWireSpool.GetColor());

		// The lambdas capture which end fired, since OnSocketed only passes the socket.
		_eltavleWireEndFirst.OnSocketed += (wireSocket) => OnWireEndSocketed(_eltavleWireEndFirst, wireSocket);
		_eltavleWireEndSecond.OnSocketed += (wireSocket) => OnWireEndSocketed(_eltavleWireEndSecond, wireSocket);
		
		_eltavleWireEndFirst.OnDesocketed += () => OnWireEndDesocketed(_eltavleWireEndFirst);
		_eltavleWireEndSecond.OnDesocketed += () => OnWireEndDesocketed(_eltavleWireEndSecond);
	}

	private void OnWireEndSocketed(EltavleWireEnd wireEnd, WireSocket wireSocket)
	{
		Log.Write("Wire end socketed");
		// The socket goes to whichever rope point this end is. If the end is neither point,
		// nothing changes.
		if (_vallanorRope3D._startPoint == wireEnd)
		{
			Log.Write("Wire end socketed: Start");
			_vallanorRope3D.StartPointSocket = wireSocket;
		}
		else if (_vallanorRope3D._endPoint == wireEnd)
		{
			Log.Write("Wire end socketed: End");
			_vallanorRope3D.EndPointSocket = wireSocket;
		}
	}
	
	private void OnWireEndDesocketed(EltavleWireEnd wireEnd)
	{
		if (_vallanorRope3D._startPoint == wireEnd)
		{
			_vallanorRope3D.StartPointSocket = null;
		}
		else if (_vallanorRope3D._endPoint == wireEnd)
		{
			_vallanorRope3D.EndPointSocket = null;
		}
	}

	public void Setup(EltavleWireColor color)
	{
		_color = color;
		
		// Duplicating gives each wire its own material, so setting the albedo does not recolor
		// every wire sharing _normalMaterial; the cast throws if that material is not a
		// StandardMaterial3D.
		var material = (StandardMaterial3D)_normalMaterial.Duplicate();
		
		material.AlbedoColor = color switch
		{
			EltavleWireColor.Blue => Colors.Blue,
			EltavleWireColor.Green => Colors.Green,
			EltavleWireColor.Brown => Colors.Brown,
			EltavleWireColor.Black => Colors.Black,
			EltavleWireColor.Gray => Colors.Gray,
			EltavleWireColor.Red => Colors.Red,
			_ => throw new ArgumentOutOfRangeException(nameof(color), color, null)
		};
		

		_vallanorRope3D.MaterialOverride = material;
	}
	
	public void Highlight(bool enable)
	{
		if(enable)
		{
			_vallanorRope3D.MaterialOverride = _highlightMaterial;
		}
		else
		{
			// Each unhighlight allocates a fresh duplicate rather than reusing the previous
			// colored material.
			Setup(_color);
		}
	}
}
