/*
 * Shows, hides or highlights one mesh, chosen by index, from an ordered list of ghost meshes
 * assigned in the editor. Both public methods share a bounds check that logs an error and changes
 * nothing when the index is out of range.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Graphics;

namespace Syvelio.Player.VR;

public partial class LocalXrSocketGhostGroup : Node
{
    [Export] private Array<MeshInstance3D> _ghostMeshes = new Array<MeshInstance3D>();
    
    public void ChangeGhostMeshVisibility(int index, bool visible)
    {
        this.AssertNotNull(_ghostMeshes);
        
        if (TryGetMatchingGhostMesh(index, out var ghostMesh))
            ghostMesh!.Visible = visible;
    }
    
    public void ChangeGhostMeshMaterial(int index, bool highlighted)
    {
        this.AssertNotNull(_ghostMeshes);
        
        if (TryGetMatchingGhostMesh(index, out var ghostMesh))
            ghostMesh!.MaterialOverride = highlighted ? CommonMaterials.Overlap : null;
    }

    private bool TryGetMatchingGhostMesh(int index, out MeshInstance3D? ghostMesh)
    {
        ghostMesh = null;
        
        if (index >= 0 && index < _ghostMeshes.Count)
        {
            ghostMesh = _ghostMeshes[index];
            return true;
        }

        Log.Write($"Invalid ghost mesh index: {index}. Mesh count: {_ghostMeshes.Count}", LogLevel.Error);
        return false;
    }
}
