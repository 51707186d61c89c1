// A plain stand-in for Revit's API (Autodesk.Revit.DB.Curve): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A bounded curve: a line or an arc.</summary>
public abstract class Curve : GeometryObject
{
    /// <summary>The start (0) or end (1) point.</summary>
    public XYZ GetEndPoint(int index) => index switch
    {
        0 => Start,
        1 => End,
        _ => throw new ArgumentOutOfRangeException(nameof(index)),
    };

    /// <summary>Points along the curve, from start to end.</summary>
    public abstract IList<XYZ> Tessellate();

    private protected abstract XYZ Start { get; }

    private protected abstract XYZ End { get; }
}
