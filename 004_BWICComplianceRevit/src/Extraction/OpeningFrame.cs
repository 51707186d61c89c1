using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Values;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// An opening's own frame, in this model's millimetres: across its face (left to right), up its face
/// (bottom to top) and through its host. Left, right, bottom and top in a clearance are read along
/// these axes; the origin is the opening box's lowest corner.
/// </summary>
internal sealed class OpeningFrame
{
    private const double MillimetresPerFoot = 304.8;

    private OpeningFrame(XYZ across, XYZ up, XYZ through, Point3 origin, string basis)
    {
        Across = across;
        Up = up;
        Through = through;
        Origin = origin;
        Basis = basis;
    }

    /// <summary>The unit direction from the opening's left edge to its right.</summary>
    public XYZ Across { get; }

    /// <summary>The unit direction from the opening's bottom edge to its top.</summary>
    public XYZ Up { get; }

    /// <summary>The unit direction through the host, from one face to the other.</summary>
    public XYZ Through { get; }

    /// <summary>Where the frame's coordinates start, in this model's millimetres.</summary>
    public Point3 Origin { get; }

    /// <summary>What the axes were taken from, in words, for the notes beside a measurement.</summary>
    public string Basis { get; }

    /// <summary>
    /// The frame of an opening in its host: a straight wall gives its run and the vertical, a floor,
    /// roof or ceiling the plan axes. Without such a host the opening's box says which way is through:
    /// its thinnest side.
    /// </summary>
    public static OpeningFrame Of(Box3 opening, Element? host, Transform? hostTransform)
    {
        var origin = opening.Min;
        if (host is Wall && host.Location is LocationCurve { Curve: Line line })
        {
            try
            {
                var a = GeometryTransforms.ToHostPoint(line.GetEndPoint(0), hostTransform);
                var b = GeometryTransforms.ToHostPoint(line.GetEndPoint(1), hostTransform);
                var run = new XYZ(b.X - a.X, b.Y - a.Y, 0d);
                // A wall whose line has no length in plan says nothing about its direction.
                if (run.GetLength() > 1e-6)
                {
                    var across = run.Normalize();
                    return new OpeningFrame(across, XYZ.BasisZ, new XYZ(-across.Y, across.X, 0d), origin,
                        "across the wall along its location line, up the vertical, through its thickness");
                }
            }
            catch (ApplicationException)
            {
                // A line that will not give its end points falls through to the opening's box.
            }
        }
        if (host is Floor or RoofBase or Ceiling)
        {
            return new OpeningFrame(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, origin,
                "across and up the model's plan axes, through the slab vertically");
        }

        // The thinnest side of the box is taken as the depth through the host.
        var dx = opening.Max.X - opening.Min.X;
        var dy = opening.Max.Y - opening.Min.Y;
        var dz = opening.Max.Z - opening.Min.Z;
        if (dz <= dx && dz <= dy)
        {
            return new OpeningFrame(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, origin,
                "the opening's box, whose thinnest side is vertical");
        }
        return dx <= dy
            ? new OpeningFrame(XYZ.BasisY, XYZ.BasisZ, XYZ.BasisX, origin, "the opening's box, whose thinnest side runs along X")
            : new OpeningFrame(XYZ.BasisX, XYZ.BasisZ, XYZ.BasisY, origin, "the opening's box, whose thinnest side runs along Y");
    }

    /// <summary>Where a box lies in this frame: the extent of its eight corners along each axis.</summary>
    public Span Measure(Box3 box)
    {
        var corners = new List<Point3>(8);
        for (var i = 0; i < 8; i++)
        {
            corners.Add(new Point3(
                (i & 1) == 0 ? box.Min.X : box.Max.X,
                (i & 2) == 0 ? box.Min.Y : box.Max.Y,
                (i & 4) == 0 ? box.Min.Z : box.Max.Z));
        }
        return Measure(corners)!.Value;
    }

    /// <summary>
    /// Where a solid lies in this frame, from the end points of its edges; null when it has no
    /// edges to read, as an empty intersection has none.
    /// </summary>
    public Span? Measure(Solid? solid)
    {
        if (solid is null)
        {
            return null;
        }
        var points = new List<Point3>();
        foreach (var item in solid.Edges)
        {
            if (item is not Edge edge)
            {
                continue;
            }
            // The tessellated edge holds its end points, so a straight edge gives both corners.
            foreach (var point in edge.AsCurve().Tessellate())
            {
                points.Add(Point3.FromRevitFeet(point.X, point.Y, point.Z));
            }
        }
        return Measure(points);
    }

    /// <summary>A point of this frame, back in this model's feet, as Revit takes it.</summary>
    public XYZ ToRevit(double across, double up, double through)
    {
        var x = Origin.X + Across.X * across + Up.X * up + Through.X * through;
        var y = Origin.Y + Across.Y * across + Up.Y * up + Through.Y * through;
        var z = Origin.Z + Across.Z * across + Up.Z * up + Through.Z * through;
        return new XYZ(x / MillimetresPerFoot, y / MillimetresPerFoot, z / MillimetresPerFoot);
    }

    private Span? Measure(IReadOnlyList<Point3> points)
    {
        if (points.Count == 0)
        {
            return null;
        }
        double a0 = double.MaxValue, a1 = double.MinValue;
        double u0 = double.MaxValue, u1 = double.MinValue;
        double t0 = double.MaxValue, t1 = double.MinValue;
        foreach (var p in points)
        {
            double x = p.X - Origin.X, y = p.Y - Origin.Y, z = p.Z - Origin.Z;
            var a = x * Across.X + y * Across.Y + z * Across.Z;
            var u = x * Up.X + y * Up.Y + z * Up.Z;
            var t = x * Through.X + y * Through.Y + z * Through.Z;
            a0 = Math.Min(a0, a); a1 = Math.Max(a1, a);
            u0 = Math.Min(u0, u); u1 = Math.Max(u1, u);
            t0 = Math.Min(t0, t); t1 = Math.Max(t1, t);
        }
        return new Span(a0, a1, u0, u1, t0, t1);
    }

    /// <summary>The extent of something along the frame's three axes, in millimetres from its origin.</summary>
    internal readonly struct Span
    {
        public Span(double acrossMin, double acrossMax, double upMin, double upMax, double throughMin, double throughMax)
        {
            AcrossMin = acrossMin;
            AcrossMax = acrossMax;
            UpMin = upMin;
            UpMax = upMax;
            ThroughMin = throughMin;
            ThroughMax = throughMax;
        }

        public double AcrossMin { get; }
        public double AcrossMax { get; }
        public double UpMin { get; }
        public double UpMax { get; }
        public double ThroughMin { get; }
        public double ThroughMax { get; }

        public double Width => AcrossMax - AcrossMin;
        public double Height => UpMax - UpMin;
        public double Depth => ThroughMax - ThroughMin;
        public double AcrossCentre => (AcrossMin + AcrossMax) / 2d;
        public double UpCentre => (UpMin + UpMax) / 2d;
    }
}
