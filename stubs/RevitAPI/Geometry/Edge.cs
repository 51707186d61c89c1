// A plain stand-in for Revit's API (Autodesk.Revit.DB.Edge): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A boundary line between two faces of a solid.</summary>
public class Edge : GeometryObject
{
    private readonly XYZ _start;
    private readonly XYZ _end;

    private Edge(XYZ start, XYZ end)
    {
        _start = start;
        _end = end;
    }

    /// <summary>The twelve edges of a box.</summary>
    internal static IEnumerable<Edge> OfBox(AxisBox box)
    {
        var p = box.Corners(); // bit 0/1/2 of the index chooses max X/Y/Z
        for (var i = 0; i < 8; i++)
        {
            for (var bit = 1; bit <= 4; bit <<= 1)
            {
                // Each edge joins a corner on the min side of one axis to its twin on the max side.
                if ((i & bit) == 0)
                {
                    yield return new Edge(p[i], p[i | bit]);
                }
            }
        }
    }

    /// <summary>The edge as a curve.</summary>
    public Curve AsCurve() => Line.CreateBound(_start, _end);
}
