// A plain stand-in for Revit's API: builds the transforms that place instances, links and connectors.
namespace Autodesk.Revit.DB;

/// <summary>Transforms built from an origin and three axes (feet).</summary>
internal static class Placements
{
    /// <summary>The transform taking the origin to <paramref name="origin"/> and the world axes to the three given.</summary>
    internal static Transform Frame(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
    {
        var frame = Transform.Identity;
        frame.Origin = origin;
        frame.BasisX = basisX;
        frame.BasisY = basisY;
        frame.BasisZ = basisZ;
        return frame;
    }

    /// <summary>A move by <paramref name="offset"/>.</summary>
    internal static Transform Translation(XYZ offset) => Frame(offset, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

    /// <summary>A turn of <paramref name="radians"/> about the Z axis through the origin, then a move by <paramref name="offset"/>.</summary>
    internal static Transform TurnThenMove(double radians, XYZ offset)
    {
        var cos = System.Math.Cos(radians);
        var sin = System.Math.Sin(radians);
        return Frame(offset, new XYZ(cos, sin, 0), new XYZ(-sin, cos, 0), XYZ.BasisZ);
    }

    /// <summary>A copy of <paramref name="source"/>.</summary>
    internal static Transform Copy(Transform source) => Frame(source.Origin, source.BasisX, source.BasisY, source.BasisZ);

    /// <summary>A box from <paramref name="min"/> to <paramref name="max"/>.</summary>
    internal static BoundingBoxXYZ Box(XYZ min, XYZ max) => new() { Min = min, Max = max };
}
