// A plain stand-in for Revit's API (Autodesk.Revit.DB.GeometryInstance): only the members the add-in calls.
using System;
using System.Linq;

namespace Autodesk.Revit.DB;

/// <summary>A placed copy of a family's geometry: the symbol's own geometry and the transform that places it.</summary>
public class GeometryInstance : GeometryObject
{
    private readonly GeometryElement _symbolGeometry;

    /// <summary>The symbol geometry <paramref name="symbolGeometry"/> (in the family's frame) placed by <paramref name="transform"/>.</summary>
    public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
    {
        _symbolGeometry = symbolGeometry ?? throw new ArgumentNullException(nameof(symbolGeometry));
        Transform = transform ?? throw new ArgumentNullException(nameof(transform));
    }

    /// <summary>Places the symbol geometry in the model.</summary>
    public Transform Transform { get; }

    /// <summary>The geometry in the model's coordinates.</summary>
    public GeometryElement GetInstanceGeometry() => GeometryElement.Moved(_symbolGeometry, Transform);

    /// <summary>The geometry in the family's own coordinates.</summary>
    public GeometryElement GetSymbolGeometry() => _symbolGeometry;

    /// <summary>This instance placed by <paramref name="transform"/> after its own transform.</summary>
    internal GeometryInstance Moved(Transform transform) =>
        new(_symbolGeometry, Compose(transform, Transform));

    // outer after inner: a point goes through inner first.
    private static Transform Compose(Transform outer, Transform inner)
    {
        return new Transform(inner)
        {
            Origin = outer.OfPoint(inner.Origin),
            BasisX = outer.OfVector(inner.BasisX),
            BasisY = outer.OfVector(inner.BasisY),
            BasisZ = outer.OfVector(inner.BasisZ),
        };
    }
}
