// A plain stand-in for Revit's API (Autodesk.Revit.DB.XYZ): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>A point or vector in Revit's internal units (feet).</summary>
public class XYZ
{
    private const double Tolerance = 1e-9;

    /// <summary>A point or vector from its three coordinates.</summary>
    public XYZ(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>The origin.</summary>
    public static XYZ Zero => new(0, 0, 0);

    /// <summary>The unit vector along X.</summary>
    public static XYZ BasisX => new(1, 0, 0);

    /// <summary>The unit vector along Y.</summary>
    public static XYZ BasisY => new(0, 1, 0);

    /// <summary>The unit vector along Z.</summary>
    public static XYZ BasisZ => new(0, 0, 1);

    public double X { get; }

    public double Y { get; }

    public double Z { get; }

    public XYZ Add(XYZ source) => new(X + source.X, Y + source.Y, Z + source.Z);

    public XYZ Subtract(XYZ source) => new(X - source.X, Y - source.Y, Z - source.Z);

    public XYZ Multiply(double value) => new(X * value, Y * value, Z * value);

    public XYZ Divide(double value) => new(X / value, Y / value, Z / value);

    public XYZ Negate() => new(-X, -Y, -Z);

    public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

    public XYZ CrossProduct(XYZ source) =>
        new(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

    /// <summary>The length of this vector.</summary>
    public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

    /// <summary>This vector scaled to unit length; the zero vector stays zero.</summary>
    public XYZ Normalize()
    {
        var length = GetLength();
        return length < Tolerance ? new XYZ(0, 0, 0) : Divide(length);
    }

    /// <summary>The distance from this point to <paramref name="source"/>.</summary>
    public double DistanceTo(XYZ source) => Subtract(source).GetLength();

    /// <summary>True when every coordinate is within Revit's default tolerance of <paramref name="source"/>.</summary>
    public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, Tolerance);

    /// <summary>True when every coordinate is within <paramref name="tolerance"/> of <paramref name="source"/>.</summary>
    public bool IsAlmostEqualTo(XYZ source, double tolerance) =>
        Math.Abs(X - source.X) <= tolerance
        && Math.Abs(Y - source.Y) <= tolerance
        && Math.Abs(Z - source.Z) <= tolerance;

    public override string ToString() => $"({X:0.######}, {Y:0.######}, {Z:0.######})";
}
