// A plain stand-in for Revit's API (Autodesk.Revit.DB.GeometryElement): only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB;

/// <summary>The geometry of an element: the solids and instances it is drawn as.</summary>
public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
{
    private readonly List<GeometryObject> _objects;

    /// <summary>The geometry made of <paramref name="objects"/> (the stand-in's model builds these).</summary>
    public GeometryElement(IEnumerable<GeometryObject> objects)
    {
        _objects = objects?.Where(o => o is not null).ToList() ?? new List<GeometryObject>();
    }

    /// <summary>A copy of <paramref name="geometry"/> with every object moved by <paramref name="transform"/>.</summary>
    internal static GeometryElement Moved(GeometryElement geometry, Transform transform) =>
        new(geometry._objects.Select(o => Move(o, transform)));

    public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // The stand-in's model draws elements only as solids and instances; nothing else needs moving.
    private static GeometryObject Move(GeometryObject item, Transform transform) => item switch
    {
        Solid solid => SolidUtils.CreateTransformed(solid, transform),
        GeometryInstance instance => instance.Moved(transform),
        _ => item,
    };
}
