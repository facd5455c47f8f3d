/*
 * Filters area and body enter/exit events through the Active flag and subclass checks, then runs
 * subclass Enter/Exit logic and emits the OnEnter/OnExit Godot signals. Handlers are subscribed
 * and a synchronizer is created on each tree entry, from the properties
 * GetSynchronizableProperties yields.
 */
using System;
using System.Collections.Generic;
using Godot;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Common;

[GlobalClass]
public abstract partial class BaseProximityArea3D : Area3D, Syvelio.Synchronisation.ISynchronizable
{
	// When false, all enter/exit events are ignored.
	[Export]
	private bool _active = true;
	public bool Active
	{
		get => _active;
		set
		{
			// The guard makes OnActiveStateChanged fire only on a real change.
			if (_active == value) return;
			_active = value;
			// Notify listeners.
			OnActiveStateChanged?.Invoke(value);
		}
	}

	// Event fired when Active changes.
	public event Action<bool> OnActiveStateChanged;
	public override void _EnterTree()
	{
		base._EnterTree();

		AreaEntered += TryEnter;
		AreaExited += TryExit;
		BodyEntered += TryEnter;
		BodyExited += TryExit;

		this.CreateSynchronizer(GetSynchronizableProperties());
	}

	private void TryEnter(Node3D body)
	{
		if (!Active) return;
		if (!CheckEnter(body)) return;
		// Enter runs before the signal, so signal listeners see the state it updated.
		Enter(body);
		EmitSignalOnEnter();
	}

	private void TryExit(Node3D body)
	{
		if (!Active) return;
		if (!CheckExit(body)) return;
		Exit(body);
		EmitSignalOnExit();
	}

	protected void SetActive(bool active)
	{
		Active = active;
		// Unlike the Active setter alone, this also stops processing and hides the node.
		ProcessMode = active ? ProcessModeEnum.Inherit : ProcessModeEnum.Disabled;
		SetVisible(active);
	}

	/// <summary>
	/// Overrides can yield these base entries and add their own.
	/// </summary>
	public virtual IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(Node3D.PropertyName.Visible, false, this);
		yield return new SynchronizableProperty(PropertyName.Active, false, this);
	}

	protected abstract bool CheckEnter(object type);
	protected abstract bool CheckExit(object type);
	protected abstract void Enter(object type);
	protected abstract void Exit(object type);

	[Signal] public delegate void OnEnterEventHandler();
	[Signal] public delegate void OnExitEventHandler();
}
