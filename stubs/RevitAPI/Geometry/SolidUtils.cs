// A plain stand-in for Revit's API (Autodesk.Revit.DB.SolidUtils): only the members the add-in calls.
using System;
using System.Linq;

namespace Autodesk.Revit.DB;

/// <summary>Operations on solids.</summary>
public static class SolidUtils
{
    /// <summary>
    /// A copy of <paramref name="solid"/> moved by <paramref name="transform"/>: exact for a translation; under a
    /// rotation each box becomes the axis-aligned box around its turned corners (a plain approximation).
    /// </summary>
    public static Solid CreateTransformed(Solid solid, Transform transform)
    {
        if (solid is null || transform is null)
        {
            throw new ArgumentNullException(solid is null ? nameof(solid) : nameof(transform));
        }
        return new Solid(solid.Boxes.Select(b => b.Transformed(transform)));
    }
}
