// A plain stand-in for Revit's API (Autodesk.Revit.DB.TessellatedShapeBuilder): only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB;

/// <summary>
/// Builds geometry from polygons grouped in connected face sets. A set opened as a solid whose faces close (every
/// edge shared by an even number of faces) becomes a solid: in the stand-in, the axis-aligned box around its
/// vertices. Any other set falls back to a mesh of its faces.
/// </summary>
public class TessellatedShapeBuilder
{
    // Vertices closer than this (feet) count as one when matching edges.
    private const double VertexTolerance = 1e-6;

    private readonly List<(bool IsSolid, List<TessellatedFace> Faces)> _sets = new();
    private List<TessellatedFace>? _open;
    private bool _openIsSolid;
    private TessellatedShapeBuilderResult? _result;

    /// <summary>What to try to build.</summary>
    public TessellatedShapeBuilderTarget Target { get; set; } = TessellatedShapeBuilderTarget.AnyGeometry;

    /// <summary>What to give back when a set does not close.</summary>
    public TessellatedShapeBuilderFallback Fallback { get; set; } = TessellatedShapeBuilderFallback.Mesh;

    /// <summary>Starts a face set; <paramref name="isSolid"/> says it is meant to enclose a volume.</summary>
    public void OpenConnectedFaceSet(bool isSolid)
    {
        if (_open is not null)
        {
            throw new InvalidOperationException("A connected face set is already open.");
        }
        _open = new List<TessellatedFace>();
        _openIsSolid = isSolid;
    }

    /// <summary>Adds a face to the open set.</summary>
    public void AddFace(TessellatedFace face)
    {
        if (face is null)
        {
            throw new ArgumentNullException(nameof(face));
        }
        if (_open is null)
        {
            throw new InvalidOperationException("No connected face set is open.");
        }
        _open.Add(face);
    }

    /// <summary>Ends the open set, keeping its faces.</summary>
    public void CloseConnectedFaceSet()
    {
        if (_open is null)
        {
            throw new InvalidOperationException("No connected face set is open.");
        }
        _sets.Add((_openIsSolid, _open));
        _open = null;
    }

    /// <summary>Drops the open set and its faces.</summary>
    public void CancelConnectedFaceSet()
    {
        if (_open is null)
        {
            throw new InvalidOperationException("No connected face set is open.");
        }
        _open = null;
    }

    /// <summary>Builds the closed sets.</summary>
    public void Build()
    {
        if (_open is not null)
        {
            throw new InvalidOperationException("A connected face set is still open.");
        }
        var objects = new List<GeometryObject>();
        foreach (var (isSolid, faces) in _sets)
        {
            if (faces.Count == 0)
            {
                continue;
            }
            if (isSolid && Closes(faces))
            {
                objects.Add(new Solid(new[] { AxisBox.Around(faces.SelectMany(f => f.Vertices)) }));
            }
            else if (Fallback == TessellatedShapeBuilderFallback.Mesh)
            {
                objects.Add(new Mesh(faces.SelectMany(Fan)));
            }
        }
        _result = new TessellatedShapeBuilderResult(objects);
    }

    /// <summary>What <see cref="Build"/> gave.</summary>
    public TessellatedShapeBuilderResult GetBuildResult() =>
        _result ?? throw new InvalidOperationException("Build has not been called.");

    // True when every edge is shared by an even number of faces, so the surface has no open border.
    private static bool Closes(List<TessellatedFace> faces)
    {
        var uses = new Dictionary<((long, long, long), (long, long, long)), int>();
        foreach (var face in faces)
        {
            var vertices = face.Vertices;
            for (var i = 0; i < vertices.Count; i++)
            {
                var a = Key(vertices[i]);
                var b = Key(vertices[(i + 1) % vertices.Count]);
                var edge = a.CompareTo(b) <= 0 ? (a, b) : (b, a);
                uses[edge] = uses.TryGetValue(edge, out var count) ? count + 1 : 1;
            }
        }
        return uses.Values.All(count => count % 2 == 0);
    }

    private static (long, long, long) Key(XYZ point) =>
        ((long)Math.Round(point.X / VertexTolerance), (long)Math.Round(point.Y / VertexTolerance), (long)Math.Round(point.Z / VertexTolerance));

    // A polygon as a fan of triangles from its first vertex.
    private static IEnumerable<MeshTriangle> Fan(TessellatedFace face)
    {
        for (var i = 1; i + 1 < face.Vertices.Count; i++)
        {
            yield return new MeshTriangle(face.Vertices[0], face.Vertices[i], face.Vertices[i + 1]);
        }
    }
}
