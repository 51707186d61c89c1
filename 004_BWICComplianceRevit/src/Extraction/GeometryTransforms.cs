using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Values;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace BWICCompliance.Revit.Extraction;

/// <summary>Converts Revit geometry into the model's own values, in this model's coordinates.</summary>
internal static class GeometryTransforms
{
    /// <summary>An element's bounding box, with the box's own transform and any link transform applied.</summary>
    public static Box3? TryReadBoundingBox(Element element, Transform? linkTransform)
    {
        if (element is null)
        {
            return null;
        }
        BoundingBoxXYZ? box;
        try
        {
            box = element.get_BoundingBox(null);
        }
        catch (ApplicationException)
        {
            return null;
        }
        if (box is null)
        {
            return null;
        }
        // An identity box transform is treated like no transform, so the fast path below can be
        // taken.
        var boxTransform = box.Transform is not null && !box.Transform.IsIdentity ? box.Transform : null;
        if (boxTransform is null && linkTransform is null)
        {
            // Without any transform, the two stored corners already bound the box.
            return TryBuild(box.Min, box.Max);
        }
        var corners = new Point3[8];
        for (var i = 0; i < 8; i++)
        {
            // Bits 0, 1 and 2 of i choose min or max for X, Y and Z, giving all 8 corners. A
            // rotated box needs every corner so the new bounds enclose it.
            var corner = new XYZ(
                (i & 1) == 0 ? box.Min.X : box.Max.X,
                (i & 2) == 0 ? box.Min.Y : box.Max.Y,
                (i & 4) == 0 ? box.Min.Z : box.Max.Z);
            if (boxTransform is not null)
            {
                corner = boxTransform.OfPoint(corner);
            }
            corners[i] = ToHostPoint(corner, linkTransform);
        }
        try
        {
            // The axis-aligned box is rebuilt around the moved corners, so a rotated box grows to
            // enclose its turned shape.
            return Box3.Bounding(corners);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>A Revit point, moved by a link's transform when there is one.</summary>
    public static Point3 ToHostPoint(XYZ point, Transform? linkTransform)
    {
        var moved = linkTransform is null ? point : linkTransform.OfPoint(point);
        return Point3.FromRevitFeet(moved.X, moved.Y, moved.Z);
    }

    /// <summary>A solid with a link's transform applied, or null where Revit will not transform it.</summary>
    public static Solid? ToHostSolid(Solid? solid, Transform? linkTransform)
    {
        if (solid is null)
        {
            return null;
        }
        // An identity or missing link transform returns the same solid instance and does not copy
        // it.
        if (linkTransform is null || linkTransform.IsIdentity)
        {
            return solid;
        }
        try
        {
            return SolidUtils.CreateTransformed(solid, linkTransform);
        }
        catch (ApplicationException)
        {
            return null;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>Moves every held body into this model's coordinates: or nothing, when one would not move, because a partial list says the same wrong thing as an empty one does.</summary>
    public static IReadOnlyList<Solid> ToHostSolids(IReadOnlyList<Solid>? solids, Transform? linkTransform)
    {
        if (solids is null || solids.Count == 0)
        {
            return EmptySolids;
        }
        var moved = new List<Solid>(solids.Count);
        foreach (var solid in solids)
        {
            var world = ToHostSolid(solid, linkTransform);
            if (world is null)
            {
                // A single body that will not move makes the whole list empty, as the summary
                // above states.
                return EmptySolids;
            }
            moved.Add(world);
        }
        return moved;
    }

    // An empty list, shared rather than built anew per element.
    public static readonly IReadOnlyList<Solid> EmptySolids = new Solid[0];

    private static Box3? TryBuild(XYZ min, XYZ max)
    {
        try
        {
            return new Box3(Point3.FromRevitFeet(min.X, min.Y, min.Z), Point3.FromRevitFeet(max.X, max.Y, max.Z));
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
