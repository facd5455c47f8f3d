/*
 * Outlines meshes while interactors hover this area. On entering the tree it settles on a mesh
 * owner, falling back to the first direct mesh child, and caches that owner's meshes once. Hover
 * and Unhover keep a count of hovering interactors and emit the start and stop signals only when
 * the hover begins or ends. Each call applies or clears the overlay material on every cached mesh.
 */
using Godot;
using Syvelio.Foundation.Observability;
using Syvelio.Graphics;

namespace Syvelio.Interaction.Common;

[GlobalClass]
public partial class Highlightable3D : Area3D
{
	[Export] private bool _isIncludeChildren = true;
	[Export] private Node _meshOwner;
	[Export] private Material _highlightMaterial = CommonMaterials.Outline;
	private Godot.Collections.Array<MeshInstance3D> _highlightableMeshes = [];
	private int _numberOfHoveringInteractors;
	private bool _isHovered;

	[Signal] public delegate void OnStartHoverEventHandler();
	[Signal] public delegate void OnStopHoverEventHandler();

	public override void _EnterTree()
	{
		// Mesh collection runs only outside the editor.
		if (Engine.IsEditorHint()) return;
		base._EnterTree();

		foreach (var child in GetChildren())
		{
			// Only the first direct mesh child is taken, and only when no owner was assigned.
			if (!IsInstanceValid(_meshOwner) && child is MeshInstance3D mesh)
				_meshOwner = mesh;
		}

		_highlightableMeshes = GetHighlightableMeshes();
	}

	private Godot.Collections.Array<MeshInstance3D> GetHighlightableMeshes()
	{
		Godot.Collections.Array<MeshInstance3D> foundMeshes = [];
		if (!IsInstanceValid(_meshOwner))
			return foundMeshes;

		foundMeshes = GetHighlightableMeshesRecursive(_meshOwner, foundMeshes);
		if (foundMeshes.Count == 0)
			Log.Write($"There are no highlightable meshes referenced for interactable: {Name}", LogLevel.Warning);
		return foundMeshes;
	}

	private Godot.Collections.Array<MeshInstance3D> GetHighlightableMeshesRecursive(Node meshOwner,
		Godot.Collections.Array<MeshInstance3D> foundMeshes)
	{
		if (meshOwner is MeshInstance3D meshInstance3D && !foundMeshes.Contains(meshInstance3D))
			foundMeshes.Add(meshInstance3D);

		foreach (var child in meshOwner.GetChildren())
		{
			// With children included the whole subtree is walked; otherwise only the owner and its
			// direct mesh children are gathered.
			if (_isIncludeChildren)
			{
				var childMeshes = GetHighlightableMeshesRecursive(child, foundMeshes);
				foreach (var mesh in childMeshes)
					if (!foundMeshes.Contains(mesh))
						foundMeshes.Add(mesh);
			}
			else if (child is MeshInstance3D childMesh && !foundMeshes.Contains(childMesh))
			{
				foundMeshes.Add(childMesh);
			}
		}

		return foundMeshes;
	}

	public void Hover()
	{
		if (!_isHovered)
			EmitSignalOnStartHover();

		_numberOfHoveringInteractors++;
		_isHovered = true;
		ToggleHighlight(_isHovered);
	}

	public void Unhover()
	{
		// A count of zero or less ends the hover, so two interactors need two Unhover calls before
		// OnStopHover fires.
		_numberOfHoveringInteractors--;
		_isHovered = _numberOfHoveringInteractors > 0;
		if (_isHovered == false)
		{
			_numberOfHoveringInteractors = 0;
			EmitSignalOnStopHover();
		}

		ToggleHighlight(_isHovered);
	}

	private void ToggleHighlight(bool isHighlighted)
	{
		foreach (var mesh in _highlightableMeshes)
			mesh.MaterialOverlay = isHighlighted ? _highlightMaterial : null;
	}
}
