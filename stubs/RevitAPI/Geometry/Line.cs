// A plain stand-in for Revit's API (Autodesk.Revit.DB.Line): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A straight segment.</summary>
public class Line : Curve
{
    private readonly XYZ _start;
    private readonly XYZ _end;

    private Line(XYZ start, XYZ end)
    {
        _start = start;
        _end = end;
    }

    /// <summary>The segment from <paramref name="endpoint1"/> to <paramref name="endpoint2"/>.</summary>
    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
    {
        if (endpoint1 is null || endpoint2 is null)
        {
            throw new ArgumentNullException(endpoint1 is null ? nameof(endpoint1) : nameof(endpoint2));
        }
        if (endpoint1.IsAlmostEqualTo(endpoint2))
        {
            throw new ArgumentException("The two points of a line must be apart.", nameof(endpoint2));
        }
        return new Line(endpoint1, endpoint2);
    }

    /// <summary>Both end points.</summary>
    public override IList<XYZ> Tessellate() => new List<XYZ> { _start, _end };

    private protected override XYZ Start => _start;

    private protected override XYZ End => _end;
}
