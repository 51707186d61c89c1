// A plain stand-in for Revit's API (Autodesk.Revit.DB.BoundingBoxIntersectsFilter): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>Passes elements whose bounding box meets the outline (touching counts).</summary>
public class BoundingBoxIntersectsFilter : ElementFilter
{
    private readonly Outline _outline;

    /// <summary>A filter for the region <paramref name="outline"/>.</summary>
    public BoundingBoxIntersectsFilter(Outline outline)
    {
        _outline = outline ?? throw new ArgumentNullException(nameof(outline));
    }

    internal override bool Passes(Element element)
    {
        var box = element.get_BoundingBox(null);
        if (box is null)
        {
            return false;
        }
        var min = _outline.MinimumPoint;
        var max = _outline.MaximumPoint;
        return box.Min.X <= max.X && box.Max.X >= min.X
            && box.Min.Y <= max.Y && box.Max.Y >= min.Y
            && box.Min.Z <= max.Z && box.Max.Z >= min.Z;
    }
}
