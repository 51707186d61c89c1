// A plain stand-in for Revit's API (Autodesk.Revit.DB.TessellatedFace): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>One flat polygon handed to a <see cref="TessellatedShapeBuilder"/>.</summary>
public class TessellatedFace
{
    /// <summary>The polygon through <paramref name="outerLoopVertices"/>, with the material <paramref name="materialId"/>.</summary>
    public TessellatedFace(IList<XYZ> outerLoopVertices, ElementId materialId)
    {
        if (outerLoopVertices is null || outerLoopVertices.Count < 3)
        {
            throw new ArgumentException("A face needs at least three vertices.", nameof(outerLoopVertices));
        }
        Vertices = new List<XYZ>(outerLoopVertices);
        MaterialId = materialId;
    }

    internal IReadOnlyList<XYZ> Vertices { get; }

    internal ElementId MaterialId { get; }
}
