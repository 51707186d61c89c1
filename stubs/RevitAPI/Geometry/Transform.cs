// A plain stand-in for Revit's API (Autodesk.Revit.DB.Transform): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>An affine transform: an origin and three basis vectors (the images of X, Y and Z).</summary>
public class Transform
{
    private const double Tolerance = 1e-9;

    /// <summary>A copy of <paramref name="source"/>.</summary>
    public Transform(Transform source)
    {
        Origin = source.Origin;
        BasisX = source.BasisX;
        BasisY = source.BasisY;
        BasisZ = source.BasisZ;
    }

    private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
    {
        Origin = origin;
        BasisX = basisX;
        BasisY = basisY;
        BasisZ = basisZ;
    }

    /// <summary>The transform that moves nothing.</summary>
    public static Transform Identity => new(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

    /// <summary>A translation by <paramref name="vector"/>.</summary>
    public static Transform CreateTranslation(XYZ vector) => new(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

    /// <summary>Where the origin goes.</summary>
    public XYZ Origin { get; set; }

    /// <summary>Where the X axis goes.</summary>
    public XYZ BasisX { get; set; }

    /// <summary>Where the Y axis goes.</summary>
    public XYZ BasisY { get; set; }

    /// <summary>Where the Z axis goes.</summary>
    public XYZ BasisZ { get; set; }

    /// <summary>True when this transform moves nothing.</summary>
    public bool IsIdentity =>
        Origin.IsAlmostEqualTo(XYZ.Zero, Tolerance)
        && BasisX.IsAlmostEqualTo(XYZ.BasisX, Tolerance)
        && BasisY.IsAlmostEqualTo(XYZ.BasisY, Tolerance)
        && BasisZ.IsAlmostEqualTo(XYZ.BasisZ, Tolerance);

    /// <summary>The transform that undoes this one.</summary>
    public Transform Inverse
    {
        get
        {
            // The 3x3 matrix has the basis vectors as its columns; its inverse is the adjugate over the determinant.
            var c0 = BasisY.CrossProduct(BasisZ);
            var c1 = BasisZ.CrossProduct(BasisX);
            var c2 = BasisX.CrossProduct(BasisY);
            var determinant = BasisX.DotProduct(c0);
            if (Math.Abs(determinant) < Tolerance)
            {
                throw new InvalidOperationException("The transform cannot be inverted.");
            }
            // Rows of the inverse are c0, c1, c2 divided by the determinant; return its columns.
            var basisX = new XYZ(c0.X, c1.X, c2.X).Divide(determinant);
            var basisY = new XYZ(c0.Y, c1.Y, c2.Y).Divide(determinant);
            var basisZ = new XYZ(c0.Z, c1.Z, c2.Z).Divide(determinant);
            var inverse = new Transform(XYZ.Zero, basisX, basisY, basisZ);
            inverse.Origin = inverse.OfVector(Origin).Negate();
            return inverse;
        }
    }

    /// <summary>Where this transform takes the point <paramref name="point"/>.</summary>
    public XYZ OfPoint(XYZ point) => Origin.Add(OfVector(point));

    /// <summary>Where this transform takes the vector <paramref name="vector"/> (no translation).</summary>
    public XYZ OfVector(XYZ vector) =>
        BasisX.Multiply(vector.X).Add(BasisY.Multiply(vector.Y)).Add(BasisZ.Multiply(vector.Z));

}
