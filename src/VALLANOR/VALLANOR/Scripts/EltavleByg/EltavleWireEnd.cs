/*
 * Makes one end of a wire pickable and keeps every end's collision and highlight in sync with
 * whether any end is held. Picking up or dropping an end sets the static CurrentlyHeldWireEnd and
 * fires the static OnWirePickedUp or OnWireDropped, which every live end handles. While any end is
 * held, every end uses its small collision shape and hides its highlight meshes. Hover state is
 * polled in _Process so the parent wire highlights once per hover, and only while no Interactor is
 * set.
 */
using Godot;
using System;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class EltavleWireEnd : Interactable
{
	/// <summary>
	/// Shared by all ends. Set on pickup and cleared on drop, so at most one end is recorded as
	/// held.
	/// </summary>
	public static EltavleWireEnd CurrentlyHeldWireEnd; 
	public static Action OnWirePickedUp;
	public static Action OnWireDropped;
	
	/// <summary>
	/// EltavleWire subscribes to these two delegates to update its rope sockets.
	/// </summary>
	public Action<WireSocket> OnSocketed;
	public Action OnDesocketed;

	[Export] private CollisionShape3D _bigCollisionShape3D = null!;
	[Export] private CollisionShape3D _smallCollisionShape3D = null!;
	[Export] private Node3D _highlightMeshParent = null!;
	[Export] private EltavleWire _parentWire = null!;
	
	private bool _isHovered = false;
	private bool _isHighlighting = false;

	public override void _Ready()
	{
		base._Ready();
		
		this.AssertNotNull(_bigCollisionShape3D);
		this.AssertNotNull(_smallCollisionShape3D);
		this.AssertNotNull(_highlightMeshParent);
		this.AssertNotNull(_parentWire);

		OnStart += OnThisWirePickedUp;
		OnStop += OnThisWireDropped;
		
		OnStartHover += OnThisWireHoverStart;
		OnStopHover += OnThisWireHoverStop;

		// These static delegates outlive any single node. _ExitTree removes the handlers so freed
		// ends are not called.
		OnWirePickedUp += OnAnyWirePickedUp;
		OnWireDropped += OnAnyWireDropped;
		
		// Starting state matches "nothing held": big shape on, small shape off.
		_bigCollisionShape3D.Disabled = false;
		_smallCollisionShape3D.Disabled = true;
	}


	public override void _Process(double delta)
	{
		base._Process(delta);
		
		// The _isHighlighting guard stops Highlight(true) from running again on every frame of one
		// hover.
		if(_isHighlighting)
			return;
		
		if(!_isHovered)
			return;
		
		if(Interactor != null)
			return;
		
		_isHighlighting = true;
		
		_parentWire.Highlight(true);
	}

	private void OnThisWireHoverStart()
	{
		_isHovered = true;
	}
	
	private void OnThisWireHoverStop()
	{
		// Restore the color only if this end actually applied the highlight.
		if(_isHighlighting)
			_parentWire.Highlight(false);
		
		_isHovered = false;
		_isHighlighting = false;
	}


	public override void _ExitTree()
	{
		base._ExitTree();
		
		OnWirePickedUp -= OnAnyWirePickedUp;
		OnWireDropped -= OnAnyWireDropped;
	}

	private void OnThisWirePickedUp()
	{
		CurrentlyHeldWireEnd = this;
		// The broadcast reaches this end too, so the held end also switches to its small shape.
		OnWirePickedUp?.Invoke();
	}

	private void OnThisWireDropped()
	{
		CurrentlyHeldWireEnd = null;
		OnWireDropped?.Invoke();
	}
	
	private void OnAnyWirePickedUp()
	{
		_bigCollisionShape3D.Disabled = true;
		_smallCollisionShape3D.Disabled = false;
		
		_highlightMeshParent.Hide();
	}
	
	private void OnAnyWireDropped()
	{
		_bigCollisionShape3D.Disabled = false;
		_smallCollisionShape3D.Disabled = true;
		
		_highlightMeshParent.Show();
	}
}
