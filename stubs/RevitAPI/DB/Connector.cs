// A plain stand-in for Revit's API (Autodesk.Revit.DB.Connector): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>
/// A joint of an MEP element: where it is, which way it faces, its section, and the connectors of other
/// elements it is joined to. Sizes are in feet.
/// </summary>
public class Connector
{
    private readonly List<Connector> _joined = new();

    internal Connector(Element owner, XYZ origin, XYZ direction, ConnectorProfileType shape, double radius, double width, double height)
    {
        Owner = owner;
        Origin = origin;
        Shape = shape;
        Radius = radius;
        Width = width;
        Height = height;
        CoordinateSystem = Frame(origin, direction);
    }

    /// <summary>The element the connector belongs to.</summary>
    public Element Owner { get; }

    /// <summary>Where the connector is, in model coordinates.</summary>
    public XYZ Origin { get; }

    /// <summary>The connector's frame: its origin, with Z pointing out of the element.</summary>
    public Transform CoordinateSystem { get; }

    /// <summary>The shape of the section.</summary>
    public ConnectorProfileType Shape { get; }

    /// <summary>The radius of a round section (0 for other shapes).</summary>
    public double Radius { get; }

    /// <summary>The width of a rectangular section (0 for other shapes).</summary>
    public double Width { get; }

    /// <summary>The height of a rectangular section (0 for other shapes).</summary>
    public double Height { get; }

    /// <summary>Whether the connector is joined to another.</summary>
    public bool IsConnected => _joined.Count > 0;

    /// <summary>The connectors this one is joined to.</summary>
    public ConnectorSet AllRefs => new(_joined);

    /// <summary>Joins this connector and <paramref name="other"/> to each other.</summary>
    internal void Join(Connector other)
    {
        if (ReferenceEquals(other, this) || _joined.Contains(other))
        {
            return;
        }
        _joined.Add(other);
        other._joined.Add(this);
    }

    private static Transform Frame(XYZ origin, XYZ direction)
    {
        var z = direction.Normalize();
        if (z.GetLength() < 1e-9)
        {
            z = XYZ.BasisZ;
        }
        // Any X square to Z will do; the world axis least aligned with Z gives a well-conditioned one.
        var seed = System.Math.Abs(z.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
        var x = seed.CrossProduct(z).Normalize();
        return Placements.Frame(origin, x, z.CrossProduct(x), z);
    }
}
