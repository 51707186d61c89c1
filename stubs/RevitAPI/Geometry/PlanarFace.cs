// A plain stand-in for Revit's API (Autodesk.Revit.DB.PlanarFace): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A flat face; in the stand-in, one rectangular side of a box.</summary>
public class PlanarFace : Face
{
    // The four corners, in order round the rectangle.
    private readonly XYZ[] _corners;

    private PlanarFace(XYZ a, XYZ b, XYZ c, XYZ d)
    {
        _corners = new[] { a, b, c, d };
    }

    /// <summary>The six sides of a box, each with its corners ordered anticlockwise seen from outside.</summary>
    internal static IEnumerable<PlanarFace> OfBox(AxisBox box)
    {
        var p = box.Corners(); // bit 0/1/2 of the index chooses max X/Y/Z
        yield return new PlanarFace(p[0], p[2], p[3], p[1]); // bottom, -Z
        yield return new PlanarFace(p[4], p[5], p[7], p[6]); // top, +Z
        yield return new PlanarFace(p[0], p[1], p[5], p[4]); // front, -Y
        yield return new PlanarFace(p[2], p[6], p[7], p[3]); // back, +Y
        yield return new PlanarFace(p[0], p[4], p[6], p[2]); // left, -X
        yield return new PlanarFace(p[1], p[3], p[7], p[5]); // right, +X
    }

    /// <summary>The rectangle as two triangles split along one diagonal.</summary>
    public override Mesh Triangulate() => new(new[]
    {
        new MeshTriangle(_corners[0], _corners[1], _corners[2]),
        new MeshTriangle(_corners[0], _corners[2], _corners[3]),
    });
}
