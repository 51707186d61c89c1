// A plain stand-in for Revit's API (Autodesk.Revit.DB.BooleanOperationsUtils): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>Boolean operations on solids, computed on the boxes they are made of.</summary>
public static class BooleanOperationsUtils
{
    /// <summary>
    /// A new solid: the intersection (every pairwise overlap of the two solids' boxes) or the difference (each box
    /// of the first with every box of the second cut out). Solids that do not meet give an empty solid.
    /// </summary>
    public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType)
    {
        if (solid0 is null || solid1 is null)
        {
            throw new ArgumentNullException(solid0 is null ? nameof(solid0) : nameof(solid1));
        }
        return booleanType switch
        {
            BooleanOperationsType.Intersect => new Solid(Intersect(solid0.Boxes, solid1.Boxes)),
            BooleanOperationsType.Difference => new Solid(Difference(solid0.Boxes, solid1.Boxes)),
            _ => throw new ArgumentOutOfRangeException(nameof(booleanType)),
        };
    }

    private static List<AxisBox> Intersect(IReadOnlyList<AxisBox> first, IReadOnlyList<AxisBox> second)
    {
        var common = new List<AxisBox>();
        foreach (var a in first)
        {
            foreach (var b in second)
            {
                if (a.Intersect(b) is AxisBox overlap)
                {
                    common.Add(overlap);
                }
            }
        }
        return common;
    }

    private static List<AxisBox> Difference(IReadOnlyList<AxisBox> first, IReadOnlyList<AxisBox> second)
    {
        var left = new List<AxisBox>(first);
        foreach (var cut in second)
        {
            var next = new List<AxisBox>();
            foreach (var piece in left)
            {
                next.AddRange(piece.Subtract(cut));
            }
            left = next;
        }
        return left;
    }
}
