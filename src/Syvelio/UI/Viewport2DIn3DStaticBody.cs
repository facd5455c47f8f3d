using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Pointer;

namespace Syvelio.UI;

#pragma warning disable CS0618
[GlobalClass]
[Tool]
internal partial class Viewport2DIn3DStaticBody : StaticBody3D
{
	/// <summary>
	///     In order to properly click UI elements, we need to send both touch and mouse signals. Generally we should
	///     rely on touch as much as possible, but to send a priority pointer, and handle cases like hovering for a cursor
	///     or tooltip, we need to rely on mouse events. In such scenarios, the mouse is "dominant", and the touch "follows".
	///     This script isn't perfect, it ignores priority pointer switching for example, but for how NodeEdit works, it's
	///     sufficient. Other Controls might still have difficulty with these inputs, but they at least aren't making
	///     any mistakes in nodes within their tree, like triggering "mouse_exited" and then
	///     "mouse_entered" in a loop.
	/// </summary>
	private int _mouseMask;

	private Viewport _viewport;
	private Node3D _dominant;
	private Node3D _mouse;
	private Node3D _priorityPointer;
	private Vector2 _mouseLast;
	private static readonly NodePath NodePathViewport = "../Viewport";
	private static readonly NodePath NodePathCollisionShape3D = "CollisionShape3D";

	[Export] public Vector2 ScreenSize { get; set; } = new(3, 2);

	[Export] public Vector2 ViewportSize { get; set; } = new(100, 100);

	[Signal]
	public delegate void PointerEventEventHandler(XrPointerEvent @event);

	private Godot.Collections.Dictionary _touches = new();
	private Godot.Collections.Dictionary _presses = new();
	private readonly List<Node3D> _pointersInsideViewport = new();

	public override void _Ready()
	{
		if (Engine.IsEditorHint()) return;
		_viewport = GetNode<SubViewport>(NodePathViewport);
		PointerEvent += OnPointerEvent;
		AssertionExceptionCustom.AssertNotNull(this, _pointersInsideViewport);
	}

	public bool IsHoveringInteractiveControl()
	{
		return IsInstanceValid(_viewport) && InteractiveControls.Nearest(_viewport.GuiGetHoveredControl()) != null;
	}

	public Vector2 GlobalToViewport(Vector3 point)
	{

		// Uses the collision shape's transform, not this body's, so the mapping follows any offset
		// or scale on the shape.
		var shapeTransform = GetNode<CollisionShape3D>(NodePathCollisionShape3D).GlobalTransform;
		var x = shapeTransform.AffineInverse() * point;

		// Maps panel-local space, centred on the collision shape, to viewport pixels. With
		// ScreenSize (3,2) and ViewportSize (100,100), local x = 0.75 gives (0.25+0.5)*100 = 75,
		// and local y = 0.5 gives (0.5-0.25)*100 = 25; Y is flipped because viewport Y grows
		// downward.
		x.X = (x.X / ScreenSize.X + 0.5f) * ViewportSize.X;
		x.Y = (0.5f - x.Y / ScreenSize.Y) * ViewportSize.Y;

		return new Vector2(x.X, x.Y);
	}

	private void OnPointerEvent(XrPointerEvent @event)
	{
		if (!IsInstanceValid(_viewport)) return;

		var pointerNode = @event.Pointer;
		var eventType = @event.EventType;

		// get touch index for pointer
		var index = _touches.TryGetValue(pointerNode, out var i) ? i.AsInt32() : -1;

		// add pointer if it's completely new, reset when re-entering
		if (index < 0 || eventType == XrPointerEvent.Type.Entered)
		{
			// Clearing both entries first means a re-entering pointer never keeps a stale press or
			// index, and its own old index is free again when NextTouchIndex runs.
			_touches.Remove(pointerNode);
			_presses.Remove(pointerNode);
			index = NextTouchIndex();
			_touches[pointerNode] = index;
			// Only the pointer that receives index 0 becomes dominant, so a pointer entering while
			// index 0 is held never takes dominance, even after the dominant leaves and is
			// cleared.
			if (index == 0) _dominant = pointerNode;
		}

		// get important info
		var position = GlobalToViewport(@event.Position);
		// Both positions go through the same mapping so the Relative values sent on drag and
		// motion are in viewport pixels.
		var lastPosition = GlobalToViewport(@event.LastPosition);
		// Pressed state is tracked per pointer, so a move from one pointer reports as dragging
		// only while that same pointer holds a press.
		bool isPressed;
		switch (eventType)
		{
			case XrPointerEvent.Type.Pressed:
				_presses[pointerNode] = true;
				isPressed = true;
				break;
			case XrPointerEvent.Type.Released:
				_presses.Remove(pointerNode);
				isPressed = false;
				break;
			default:
				isPressed = _presses.ContainsKey(pointerNode);
				break;
		}

		// submit touch inputs
		switch (eventType)
		{
			case XrPointerEvent.Type.Pressed:
				ReportTouchDown(index, position, @event.Device);
				break;
			case XrPointerEvent.Type.Released:
				ReportTouchUp(index, position, @event.Device);
				break;
			case XrPointerEvent.Type.Moved:
				ReportTouchMove(index, isPressed, lastPosition, position, @event.Device);
				break;
		}

		// broadcast mouse events very selectively

		// primary mouse pointer != priority pointer, in particular
		// it's the last pointer that a *priority* pointer pressed
		// "mouse_exited" on a Control is sent when mouse != priority

		if (_mouse == null || !_presses.ContainsKey(_mouse))
		{
			// when mouse isn't pressed, new pointers that input can become primary
			if (eventType == XrPointerEvent.Type.Pressed && pointerNode is UiPointerBase) _mouse = pointerNode;
		}
		else
		{
			// A pressed mouse pointer leaving gets a mouse-up first, so the viewport never keeps a
			// left button stuck down after the pointer is gone.
			if (eventType == XrPointerEvent.Type.Exited && pointerNode == _mouse)
			{
				// when mouse is pressed, it reverts to dominant if exiting
				if (isPressed) ReportMouseUp(position, @event.Device);
				// This takes effect before the exit cleanup below, which can clear _dominant and
				// _mouse again when the exiting pointer is also the dominant one.
				_mouse = _dominant;
				_priorityPointer = null;
			}
			else if (_mouse == null && _dominant != null)
			{
				// when _mouse is null, but there's a _dominant, set it
				_mouse = _dominant;
			}
		}

		// resolve priority pointer

		if (eventType == XrPointerEvent.Type.Entered)
		{
			// The Contains check keeps repeated Entered events from adding duplicates, so a single
			// Remove on exit is enough.
			if (!_pointersInsideViewport.Contains(pointerNode)) _pointersInsideViewport.Add(pointerNode);
			// entering is always prioritized
			_priorityPointer = pointerNode;
		}

		// Exit cleanup runs after the mouse handover above, which reads the press state this block
		// removes.
		if (eventType == XrPointerEvent.Type.Exited)
		{
			// remove from entire registry
			_touches.Remove(pointerNode);
			_presses.Remove(pointerNode);
			// if a node is exiting, we need to revert its special status
			if (pointerNode == _dominant) _dominant = null;
			// Clearing _mouse here lets the next pressing pointer become the mouse on its next
			// event.
			if (pointerNode == _mouse) _mouse = null;

			// track pointers to find a new priority pointer
			_pointersInsideViewport.Remove(pointerNode);
			// find a suitable pointer to take priority
			if (_pointersInsideViewport.Count == 0)
				_priorityPointer = null;
			else
				_priorityPointer = _pointersInsideViewport.First();
		}

		// Runs after entry and exit resolution, so the mouse pointer takes priority back from a
		// pointer that just entered whenever it sends an event.
		if (pointerNode == _mouse)
		{
			// mouse has priority over dominant, so it steals priority
			// this is the correct order for switching pointers
			_priorityPointer = pointerNode;
		}

		// actually report mouse events now...
		if (_priorityPointer == pointerNode)
			switch (eventType)
			{
				// Mouse events go out only for the priority pointer, so the viewport sees one
				// mouse while every pointer still sends its own touch events.
				case XrPointerEvent.Type.Pressed:
					ReportMouseDown(position, @event.Device);
					break;
				case XrPointerEvent.Type.Released:
					ReportMouseUp(position, @event.Device);
					break;
				case XrPointerEvent.Type.Moved:
					ReportMouseMove(isPressed, lastPosition, position, @event.Device);
					break;
			}

		// we skip the last position update for trailing events
		// this is to make sure that mouse release can actually trigger buttons, since
		// it uses "gui_get_hovered_control"

		if (eventType == XrPointerEvent.Type.Released && _pointersInsideViewport.Contains(pointerNode))
			_priorityPointer = pointerNode;
	}

	/// <summary>
	/// Device is cast straight from the pointer's device type, so the touch index and device value
	/// together name the source of each event.
	/// </summary>
	private void ReportTouchDown(int index, Vector2 at, XrPointerEvent.DeviceType device)
	{
		// touch requires InputEvent.Device to be set

		var ev = new InputEventScreenTouch
		{
			// we need to fudge this to ensure that events are recognized
			// in core script. External scripts won't count this, but it does
			// the trick for internal scripts.
			Device = (int)device,
			Index = index,
			Position = at,
			Pressed = true
		};
		_viewport?.PushInput(ev);
	}

	private void ReportTouchUp(int index, Vector2 at, XrPointerEvent.DeviceType device)
	{
		var ev = new InputEventScreenTouch
		{
			// we need to fudge this to ensure that events are recognized
			// in core script. External scripts won't count this, but it does
			// the trick for internal scripts.
			Device = (int)device,
			Index = index,
			Position = at,
			Pressed = false
		};
		_viewport?.PushInput(ev);
	}

	/// <summary>
	/// Pressure of 0 marks a drag from a pointer that is hovering but not pressed.
	/// </summary>
	private void ReportTouchMove(int index, bool pressed, Vector2 from, Vector2 to,
		XrPointerEvent.DeviceType device)
	{
		// When dispatching touch drag events, completely omitting mouse motion events
		// can cause certain elements to feel unresponsive -- in particular, scrollbars
		// seem to grab the touch, and then not let it go until mouse exited. With them
		// present, the scrollbar works fine.

		var ev = new InputEventScreenDrag
		{
			// we need to fudge this to ensure that events are recognized
			// in core script. External scripts won't count this, but it does
			// the trick for internal scripts.
			Device = (int)device,
			Index = index,
			Position = to,
			Pressure = pressed ? 1f : 0f,
			Relative = to - from
		};
		_viewport?.PushInput(ev);
	}

	private void ReportMouseDown(Vector2 at, XrPointerEvent.DeviceType device)
	{
		var ev = new InputEventMouseButton
		{
			// we need to fudge this to ensure that events are recognized
			// in core script. External scripts won't count this, but it does
			// the trick for internal scripts.
			Device = (int)device,
			ButtonIndex = MouseButton.Left,
			Pressed = true,
			Position = at,
			GlobalPosition = at,
			ButtonMask = MouseButtonMask.Left
		};
		_viewport?.PushInput(ev);
	}

	/// <summary>
	/// ButtonMask 0 states that no button is still held once this release is handled.
	/// </summary>
	private void ReportMouseUp(Vector2 at, XrPointerEvent.DeviceType device)
	{
		var ev = new InputEventMouseButton
		{
			// we need to fudge this to ensure that events are recognized
			// in core script. External scripts won't count this, but it does
			// the trick for internal scripts.
			Device = (int)device,
			ButtonIndex = MouseButton.Left,
			Pressed = false,
			Position = at,
			GlobalPosition = at,
			ButtonMask = 0
		};
		_viewport?.PushInput(ev);
	}

	/// <summary>
	/// ButtonMask keeps the left button held during a pressed move, so controls treat the motion as
	/// a drag and not as a hover.
	/// </summary>
	private void ReportMouseMove(bool pressed, Vector2 from, Vector2 to, XrPointerEvent.DeviceType device)
	{
		var ev = new InputEventMouseMotion
		{
			// we need to fudge this to ensure that events are recognized
			// in core script. External scripts won't count this, but it does
			// the trick for internal scripts.
			Device = (int)device,
			Position = to,
			GlobalPosition = to,
			Relative = to - from,
			ButtonMask = pressed ? MouseButtonMask.Left : 0,
			Pressure = pressed ? 1f : 0f
		};
		_viewport?.PushInput(ev);
	}

	private int NextTouchIndex()
	{
		// Touch indices are kept dense: returns the lowest index not held by any tracked pointer.
		// Values {0,1,3} give 2; {1,2} give 0; an empty map gives 0, which makes the next new
		// pointer the dominant one.
		var indices = _touches.Values.Select(t => t.AsInt32()).Order().ToArray();
		for (var i = 0; i < indices.Length; i++)
			if (indices[i] != i)
				// the first free number not in use is next
				return i;

		return indices.Length;
	}
}
