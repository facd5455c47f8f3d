/*
 * Each frame, rebuilds a tube mesh along a quadratic Bézier curve between the global positions of
 * two nodes. The bend comes from WeightPoint when it is valid, otherwise from a point sagging
 * below the midpoint. _Process samples the curve, GenerateTubeMesh writes rings and triangles into
 * the shared _surfaceTool, and the result is committed into _mesh, which _Ready assigned as this
 * instance's Mesh.
 */
namespace AldaRia.scripts;

using System;
using Syvelio.Foundation.Debug;
using Godot;

public partial class Rope3D : MeshInstance3D {
	
	[Export]
	public Node3D? StartPoint;

	[Export]
	public Node3D? EndPoint;

	[Export]
	public float Radius = 0.01f;

	[Export]
	public int SegmentCount = 20;

	[Export]
	public int CircleSides = 8;

	[Export]
	public Node3D? WeightPoint;

	[Export(PropertyHint.Range, "0,5,0.01")]
	public float Sag = 0.5f;

	private SurfaceTool _surfaceTool = new SurfaceTool();
	private ArrayMesh _mesh = new ArrayMesh();
	private System.Collections.Generic.List<Vector3> _lastRing = new();

	public override void _Ready() {
		
		AssertionExceptionCustom.AssertNotNull(this, StartPoint);
		AssertionExceptionCustom.AssertNotNull(this, EndPoint);
		
		Mesh = _mesh;
	}

	public override void _Process(double delta) {
		if (!IsInstanceValid(StartPoint) || !IsInstanceValid(EndPoint))
			return;
		
		if (!StartPoint.IsInsideTree() || !EndPoint.IsInsideTree())
			return;

		var start = StartPoint.GlobalPosition;
		var end = EndPoint.GlobalPosition;
		
		var curvePoints = GenerateWeightedCurvePoints(start, end, SegmentCount);

		_surfaceTool.Clear();
		_surfaceTool.Begin(Mesh.PrimitiveType.Triangles);
		
		GenerateTubeMesh(curvePoints, Radius, CircleSides);

		_mesh.ClearSurfaces();
		_surfaceTool.Commit(_mesh);
	}

	private System.Collections.Generic.List<Vector3> GenerateWeightedCurvePoints(Vector3 start, Vector3 end, int segments)
	{
		var points = new System.Collections.Generic.List<Vector3>(segments + 1);

		Vector3 mid;
		
		if (IsInstanceValid(WeightPoint) && WeightPoint.IsInsideTree()) {
			mid = WeightPoint.GlobalPosition;
		}
		else {
			// With no weight node, the control point sits Sag below the chord midpoint, and a
			// negative Sag is clamped to zero; at t = 0.5 the curve is 0.25 start + 0.5 mid + 0.25
			// end, so a Sag of 0.5 drops the lowest point by 0.25.
			mid = (start + end) * 0.5f + Vector3.Down * Mathf.Max(0, Sag);
		}

		// This is clamped after the list is sized, so it only keeps t from dividing by zero and
		// gives at least two points.
		segments = Math.Max(1, segments);

		for (int i = 0; i <= segments; i++) {
			var t = (float)i / segments;

			var a = start.Lerp(mid, t);
			var b = mid.Lerp(end, t);
			// Lerping the two lerps (de Casteljau) gives the quadratic Bézier point.
			var point = a.Lerp(b, t);

			points.Add(point);
		}

		return points;
	}

	private void GenerateTubeMesh(System.Collections.Generic.List<Vector3> path, float radius, int sides) {
		_lastRing.Clear();
		
		sides = Math.Max(3, sides);

		for (int i = 0; i < path.Count; i++) {
			// The last point has no successor, so it reuses the previous segment's direction.
			var forward = (i < path.Count - 1) ? (path[i + 1] - path[i]).Normalized() : (path[i] - path[i - 1]).Normalized();

			Vector3 up = Vector3.Up;
			// A reference axis nearly parallel to forward would make the cross product close to
			// zero, so Right is used instead.
			if (Mathf.Abs(forward.Dot(up)) > 0.99f)
				up = Vector3.Right;
			var right = forward.Cross(up).Normalized();
			up = right.Cross(forward).Normalized();

			var circle = new System.Collections.Generic.List<Vector3>(sides);
			for (int j = 0; j < sides; j++) {
				float angle = j * Mathf.Tau / sides;
				var offset = right * Mathf.Cos(angle) * radius + up * Mathf.Sin(angle) * radius;
				circle.Add(path[i] + offset);
			}

			// The first ring has no predecessor, so only later rings emit faces: each side gets
			// two triangles that together form a quad between neighbouring rings.
			if (_lastRing.Count == sides) {
				for (int j = 0; j < sides; j++) {
					int nextJ = (j + 1) % sides;

					_surfaceTool.AddVertex(_lastRing[j]);
					_surfaceTool.AddVertex(circle[j]);
					_surfaceTool.AddVertex(circle[nextJ]);

					_surfaceTool.AddVertex(_lastRing[j]);
					_surfaceTool.AddVertex(circle[nextJ]);
					_surfaceTool.AddVertex(_lastRing[nextJ]);
				}
			}

			_lastRing = circle;
		}
	}
}
