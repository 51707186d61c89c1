// A plain stand-in for Revit's API (Autodesk.Revit.DB.MeshTriangle): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>One triangle of a mesh.</summary>
public class MeshTriangle
{
    private readonly XYZ[] _vertices;

    internal MeshTriangle(XYZ first, XYZ second, XYZ third)
    {
        _vertices = new[] { first, second, third };
    }

    /// <summary>The corner at <paramref name="index"/> (0, 1 or 2).</summary>
    public XYZ get_Vertex(int index)
    {
        if (index < 0 || index > 2)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        return _vertices[index];
    }
}
