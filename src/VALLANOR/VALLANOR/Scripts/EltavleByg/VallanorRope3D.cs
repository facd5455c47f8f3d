/*
 * Rebuilds a rope mesh every frame from a start node to an end node, routed through the connection
 * points of the attached wire sockets. _Process gathers the reference points: the start position,
 * then the start socket's points, then the end socket's points, then the end position.
 * ShouldGoBehindKomponents picks whether those points route behind or in front when both sockets
 * exist. Generate smooths the points into a Hermite spline path, and GenerateTubeMesh sweeps a
 * ring of vertices along that path into triangles. It writes them through the shared SurfaceTool
 * into _mesh.
 */
using Godot;
using Godot.Collections;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

/// <summary>
/// Draws a rope as a tube mesh between two points, routed through the
/// connection points of the wire sockets it is attached to.
/// </summary>
public partial class VallanorRope3D : MeshInstance3D
{
    [Export] public Node3D _startPoint;
    [Export] public Node3D _endPoint;
    public WireSocket StartPointSocket;
    public WireSocket EndPointSocket;
    [Export] public float Radius = 0.01f;
    /// <summary>
    /// Used as points per spline segment, raised to at least 1 in Generate.
    /// </summary>
    [Export] public int SegmentCount = 20;
    [Export] public int CircleSides = 8;

    /// <summary>
    /// Clamped to 0..1 in Generate, where 0 yields straight segments.
    /// </summary>
    [Export] private float _bendiness = 0.8f;

    /// <summary>
    /// Shared with GenerateTubeMesh, which only adds vertices and relies on _Process calling Begin
    /// first.
    /// </summary>
    private SurfaceTool _surfaceTool = new SurfaceTool();

    private ArrayMesh _mesh = new ArrayMesh();
    
    // Cached tube construction state
    private System.Collections.Generic.List<Vector3> _lastRing = new System.Collections.Generic.List<Vector3>();

    public override void _Ready()
    {
        Mesh = _mesh;
    }
    public override void _Process(double delta)
    {
        System.Collections.Generic.List<Vector3> referenceList = new System.Collections.Generic.List<Vector3>();
        referenceList.Add(_startPoint.GlobalPosition);

        // IsInstanceValid is false for both null and freed sockets, so the rope falls back to a
        // direct start-to-end path.
        bool hasStartSocket = IsInstanceValid(StartPointSocket);
        bool hasEndSocket = IsInstanceValid(EndPointSocket);
        // With fewer than two valid sockets the rope routes behind by default.
        bool shouldGoBehind = true;
        if (hasStartSocket && hasEndSocket)
        {
            shouldGoBehind = ShouldGoBehindKomponents();
        }
        if (hasStartSocket)
            referenceList.AddRange(StartPointSocket.GetConnectionPointPositions(false, !shouldGoBehind));
        if (hasEndSocket)
            referenceList.AddRange(EndPointSocket.GetConnectionPointPositions(true, !shouldGoBehind));
        referenceList.Add(_endPoint.GlobalPosition);
        System.Collections.Generic.List<Vector3> points = Generate(referenceList, _bendiness, SegmentCount);

        // Order matters: Begin must precede the vertices, and ClearSurfaces before Commit stops
        // each frame from appending another surface to _mesh.
        _surfaceTool.Clear();
        _surfaceTool.Begin(Mesh.PrimitiveType.Triangles);
        GenerateTubeMesh(points, Radius, CircleSides);
        _mesh.ClearSurfaces();
        _surfaceTool.Commit(_mesh);
    }

    /// <summary>
    /// Both sockets must be direct children of Komponent nodes, or the casts throw.
    /// </summary>
    bool ShouldGoBehindKomponents()
    {
        MontagePlade komponentoffset = ((Komponent)StartPointSocket.GetParent()).MontagePlade;
        MontagePlade komponenttarget = ((Komponent)EndPointSocket.GetParent()).MontagePlade;

        
        if (komponentoffset == null || komponenttarget == null )
        {
            return true;
        }

        // Example: start plate at Y 1.0 and end plate at Y 1.2 give offset 0.2, within the 0.3
        // limit, so the top/bottom side checks decide.
        float offset = komponenttarget.GlobalPosition.Y - komponentoffset.GlobalPosition.Y;

        if (Mathf.Abs(offset) > 0.3f)
        {
            return true;
        }

        bool startIsTop = StartPointSocket.IsTopSide;
        bool endIsTop = EndPointSocket.IsTopSide;

        // Example: offset 0.2 with the start on the top side and the end on the bottom side routes
        // in front.
        if (offset > 0.000001f && startIsTop && !endIsTop)
        {
            return false;
        }
        
        if (offset < -0.000001f && !startIsTop && endIsTop)
        {
            return false;
        }

        bool sameSides = startIsTop == endIsTop;
        bool sameComponent = komponentoffset == komponenttarget;
        
        // Example: both sockets on the top side of the same plate route in front, but the same
        // sides on different plates route behind.
        if (sameSides && sameComponent)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Generates a smooth, spaghetti-like rope from a list of reference points.
    /// Uses Catmull-Rom spline interpolation to wind naturally through the points.
    /// </summary>
    /// <param name="referencePoints">The list of key points the rope should pass through.</param>
    /// <param name="bendiness">How much the rope bends (0 = straight lines, 1 = very curvy). Default 0.8.</param>
    /// <param name="pointsPerSegment">How many vertices to place between each pair of reference points. Default 12.</param>
    /// <returns>A list of 3D points forming the rope path.</returns>
    private static System.Collections.Generic.List<Vector3> Generate(System.Collections.Generic.IReadOnlyList<Vector3> referencePoints, float bendiness = 0.8f, int pointsPerSegment = 12)
    {
        System.Collections.Generic.List<Vector3> result = new System.Collections.Generic.List<Vector3>();

        if (referencePoints == null || referencePoints.Count == 0)
        {
            return result;
        }

        if (referencePoints.Count == 1)
        {
            result.Add(referencePoints[0]);
            return result;
        }

        // Every segment emits pointsPerSegment points for t in [0,1) and the last point is
        // appended once, so 4 distinct points at 20 per segment give 3*20+1 = 61 points.
        bendiness = Mathf.Clamp(bendiness, 0f, 1f);
        pointsPerSegment = Mathf.Max(1, pointsPerSegment);

        // Copy points, skipping duplicates that practically overlap
        System.Collections.Generic.List<Vector3> pts = new System.Collections.Generic.List<Vector3>();
        foreach (Vector3 pt in referencePoints)
        {
            // A squared distance of 1e-8 means points closer than 0.0001 are merged. This also
            // keeps every d12 below nonzero, so the f1/f2 divisions are defined.
            if (pts.Count == 0 || pts[pts.Count - 1].DistanceSquaredTo(pt) > 0.00000001f)
            {
                pts.Add(pt);
            }
        }

        if (pts.Count == 1)
        {
            result.Add(pts[0]);
            return result;
        }

        // Tangents for a smooth spline
        for (int i = 0; i < pts.Count - 1; i++)
        {
            Vector3 p0 = pts[Mathf.Max(0, i - 1)];
            Vector3 p1 = pts[i];
            Vector3 p2 = pts[i + 1];
            Vector3 p3 = pts[Mathf.Min(pts.Count - 1, i + 2)];

            // Square-rooted chord lengths weight the tangents. Example: d01 = d12 gives f1 = 0.5,
            // so t1 is the average of the incoming and outgoing chords.
            float d01 = Mathf.Sqrt(p0.DistanceTo(p1));
            float d12 = Mathf.Sqrt(p1.DistanceTo(p2));
            float d23 = Mathf.Sqrt(p2.DistanceTo(p3));

            Vector3 t1 = Vector3.Zero;
            Vector3 t2 = Vector3.Zero;

            if (i > 0)
            {
                float f1 = d01 / (d01 + d12);
                t1 = (p1 - p0) * (1f - f1) + (p2 - p1) * f1;
            }
            if (i + 2 < pts.Count)
            {
                float f2 = d12 / (d12 + d23);
                t2 = (p2 - p1) * (1f - f2) + (p3 - p2) * f2;
            }

            // The first and last segments have no outer neighbour and use their own chord as the
            // end tangent.
            if (i == 0)
            {
                t1 = p2 - p1;
            }
            if (i + 2 == pts.Count)
            {
                t2 = p2 - p1;
            }

            if (bendiness <= 0f)
            {
                for (int j = 0; j < pointsPerSegment; j++)
                {
                    float t = (float)j / pointsPerSegment;
                    result.Add(p1.Lerp(p2, t));
                }
            }
            else
            {
                t1 *= bendiness;
                t2 *= bendiness;

                for (int j = 0; j < pointsPerSegment; j++)
                {
                    float t = (float)j / pointsPerSegment;
                    float t2_pow = t * t;
                    float t3_pow = t2_pow * t;

                    // Hermite basis: at t = 0 the point is p1 and at t = 1 it would be p2, so
                    // consecutive segments join without gaps.
                    float h00 = 2f * t3_pow - 3f * t2_pow + 1f;
                    float h10 = t3_pow - 2f * t2_pow + t;
                    float h01 = -2f * t3_pow + 3f * t2_pow;
                    float h11 = t3_pow - t2_pow;

                    Vector3 point = h00 * p1 + h10 * t1 + h01 * p2 + h11 * t2;
                    result.Add(point);
                }
            }
        }

        result.Add(pts[pts.Count - 1]);
        return result;
    }

    private void GenerateTubeMesh(System.Collections.Generic.List<Vector3> path, float radius, int sides)
    {
        _lastRing.Clear();
        if (path.Count < 2) return;
        // Fewer than 2 points leave the mesh empty, and fewer than 3 sides are raised to a
        // triangle cross-section.
        sides = Mathf.Max(3, sides);
        
        for (int i = 0; i < path.Count; i++)
        {
            // Calculate a tangent direction based on neighbors
            Vector3 forward = i < path.Count - 1 
                ? (path[i + 1] - path[i]).Normalized() 
                : (path[i] - path[i - 1]).Normalized();

            Vector3 up = Vector3.Up;
            // When forward is nearly vertical the cross product with Up would degenerate, so Right
            // is used as the reference.
            if (Mathf.Abs(forward.Dot(up)) > 0.99f) up = Vector3.Right;
            
            Vector3 right = forward.Cross(up).Normalized();
            // Recomputing up from right and forward yields an orthonormal frame for the ring.
            up = right.Cross(forward).Normalized();

            System.Collections.Generic.List<Vector3> currentRing = new System.Collections.Generic.List<Vector3>(sides);
            for (int s = 0; s < sides; s++)
            {
                // Example: 8 sides place ring vertices every 45 degrees at distance radius from
                // the path point.
                float angle = s * Mathf.Tau / sides;
                Vector3 offset = right * Mathf.Cos(angle) * radius + up * Mathf.Sin(angle) * radius;
                currentRing.Add(path[i] + offset);
            }

            // The first ring has no predecessor and only seeds _lastRing.
            if (_lastRing.Count == sides)
            {
                for (int s = 0; s < sides; s++)
                {
                    // Each quad between rings becomes two triangles of unindexed vertices, so N
                    // path points produce (N-1)*sides*6 vertices, and index wrap closes the tube.
                    int next = (s + 1) % sides;
                    _surfaceTool.AddVertex(_lastRing[s]);
                    _surfaceTool.AddVertex(currentRing[s]);
                    _surfaceTool.AddVertex(currentRing[next]);

                    _surfaceTool.AddVertex(_lastRing[s]);
                    _surfaceTool.AddVertex(currentRing[next]);
                    _surfaceTool.AddVertex(_lastRing[next]);
                }
            }

            _lastRing = currentRing;
        }
    }
}
