// A plain stand-in for Revit's API (Autodesk.Revit.DB.Outline): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>An axis-aligned box in model coordinates, given by its two extreme corners.</summary>
public class Outline
{
    /// <summary>The box from <paramref name="minimumPoint"/> to <paramref name="maximumPoint"/>.</summary>
    public Outline(XYZ minimumPoint, XYZ maximumPoint)
    {
        MinimumPoint = minimumPoint ?? throw new ArgumentNullException(nameof(minimumPoint));
        MaximumPoint = maximumPoint ?? throw new ArgumentNullException(nameof(maximumPoint));
    }

    /// <summary>The lowest corner.</summary>
    public XYZ MinimumPoint { get; set; }

    /// <summary>The highest corner.</summary>
    public XYZ MaximumPoint { get; set; }

    /// <summary>Grows the box to take in <paramref name="point"/>.</summary>
    public void AddPoint(XYZ point)
    {
        MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
        MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
    }
}
