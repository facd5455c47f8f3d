using Godot;
using Godot.Collections;

namespace Syvelio.Graphics.LineRenderer;

/// <summary>
/// Draws a polyline (e.g. the teleport arc) as a flat ribbon of <see cref="Width"/> through the given
/// points, in this node's space. The colour comes from MaterialOverride.
/// </summary>
[GlobalClass]
public partial class LineRenderer : MeshInstance3D
{
    [Export] public float Width { get; set; } = 0.02f;

    private readonly ImmediateMesh _mesh = new();

    public override void _Ready()
    {
        Mesh = _mesh;
    }

    public void SetPoints(Array<Vector3> points)
    {
        _mesh.ClearSurfaces();
        if (points.Count < 2) return;

        _mesh.SurfaceBegin(Godot.Mesh.PrimitiveType.TriangleStrip);
        for (var i = 0; i < points.Count; i++)
        {
            // The ribbon lies flat: its sideways direction is horizontal and square to the local
            // direction of the line.
            var direction = points[Mathf.Min(i + 1, points.Count - 1)] - points[Mathf.Max(i - 1, 0)];
            var side = direction.Cross(Vector3.Up);
            side = side.LengthSquared() > 1e-8f ? side.Normalized() : Vector3.Right;
            _mesh.SurfaceSetNormal(Vector3.Up);
            _mesh.SurfaceAddVertex(points[i] - side * Width * 0.5f);
            _mesh.SurfaceSetNormal(Vector3.Up);
            _mesh.SurfaceAddVertex(points[i] + side * Width * 0.5f);
        }

        _mesh.SurfaceEnd();
    }
}
