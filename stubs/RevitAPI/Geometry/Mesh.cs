// A plain stand-in for Revit's API (Autodesk.Revit.DB.Mesh): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A set of triangles.</summary>
public class Mesh : GeometryObject
{
    private readonly List<MeshTriangle> _triangles;

    internal Mesh(IEnumerable<MeshTriangle> triangles)
    {
        _triangles = new List<MeshTriangle>(triangles);
    }

    /// <summary>How many triangles there are.</summary>
    public int NumTriangles => _triangles.Count;

    /// <summary>The triangle at <paramref name="index"/>.</summary>
    public MeshTriangle get_Triangle(int index)
    {
        if (index < 0 || index >= _triangles.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        return _triangles[index];
    }
}
