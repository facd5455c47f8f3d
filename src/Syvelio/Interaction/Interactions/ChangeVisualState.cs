/*
 * Shows one mesh at a time from an exported list, picked by an index that the server steps forward
 * or backward with wraparound and that is registered for synchronisation. The index setter
 * re-applies visibility only when the value changes. _Ready applies the starting index, runs a
 * visibility pass, then creates the synchronizer.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Interactions;

public partial class ChangeVisualState : Node, ISynchronizable
{
	[Export] int _startingIndex = 0;
	[Export] Godot.Collections.Array<MeshInstance3D> _meshes = new Godot.Collections.Array<MeshInstance3D>();
	int _currentIndex;

	public int CurrentIndex
	{
		get => _currentIndex;
		set
		{
			if (_currentIndex == value) return;
			_currentIndex = value;
			SetVisibleMeshes();
		}
	}
	
	public override void _Ready()
	{
		SetVisualStateIndex(_startingIndex);
		// Needed because a starting index of 0 equals the default field value, so the setter
		// returns early without touching visibility.
		SetVisibleMeshes();

		SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
	}

	public void ChangeVisuals(bool indexIncrease)
	{
		if (!Multiplayer.IsServer()) return;
		if (_meshes.Count == 0) return;

		if (indexIncrease)
		{
			// Wraps around, e.g. with 3 meshes, increasing from index 2 gives 0, and decreasing
			// from 0 gives 2.
			if (_meshes.Count - 1 > CurrentIndex)
				CurrentIndex++;
			else 
				CurrentIndex = 0;
		}
		else
		{
			if (CurrentIndex > 0)
				CurrentIndex--;
			else 
				CurrentIndex = _meshes.Count - 1;
		}
		
		// Set appropriate mesh to be visible and others to be invisible
		for (int i = 0; i < _meshes.Count; i++)
		{
			_meshes[i].Visible = CurrentIndex == i;
		}
	}

	public void SetVisualStateIndex(int index)
	{
		CurrentIndex = index;
	}

	void SetVisibleMeshes()
	{
		// Set appropriate mesh to be visible and others to be invisible
		for (int i = 0; i < _meshes.Count; i++)
		{
			// An index outside 0..Count-1 hides every mesh.
			_meshes[i].Visible = CurrentIndex == i;
		}
	}

	public int CurrentVisualStateIndex()
	{
		return CurrentIndex;
	}

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(PropertyName.CurrentIndex, false, this);
	}
}
