// A plain stand-in for Revit's API (Autodesk.Revit.DB.GeometryCreationUtilities): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>Builds solids from profiles.</summary>
public static class GeometryCreationUtilities
{
    /// <summary>
    /// The profile swept along <paramref name="extrusionDir"/> for <paramref name="extrusionDist"/> feet. The stand-in
    /// keeps only boxes, so the body is the axis-aligned box around the swept profile (exact for an axis-aligned
    /// rectangle swept along an axis; a circle becomes the square around it).
    /// </summary>
    public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
    {
        if (profileLoops is null || profileLoops.Count == 0)
        {
            throw new ArgumentException("An extrusion needs a profile.", nameof(profileLoops));
        }
        if (extrusionDir is null || extrusionDir.GetLength() < AxisBox.Tolerance)
        {
            throw new ArgumentException("An extrusion needs a direction.", nameof(extrusionDir));
        }
        if (extrusionDist <= 0)
        {
            throw new ArgumentException("An extrusion needs a positive distance.", nameof(extrusionDist));
        }
        var sweep = extrusionDir.Normalize().Multiply(extrusionDist);
        var points = new List<XYZ>();
        foreach (var loop in profileLoops)
        {
            foreach (var curve in loop)
            {
                foreach (var point in curve.Tessellate())
                {
                    points.Add(point);
                    points.Add(point.Add(sweep));
                }
            }
        }
        return new Solid(new[] { AxisBox.Around(points) });
    }
}
