// A plain stand-in for Revit's API: the axis-aligned box every stand-in solid is made of (not a Revit type).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>An axis-aligned box in model coordinates (feet); the unit the stand-in's solids are built from.</summary>
internal readonly struct AxisBox
{
    /// <summary>Lengths below this (feet) count as nothing.</summary>
    public const double Tolerance = 1e-9;

    public AxisBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
    {
        MinX = Math.Min(minX, maxX);
        MinY = Math.Min(minY, maxY);
        MinZ = Math.Min(minZ, maxZ);
        MaxX = Math.Max(minX, maxX);
        MaxY = Math.Max(minY, maxY);
        MaxZ = Math.Max(minZ, maxZ);
    }

    public double MinX { get; }
    public double MinY { get; }
    public double MinZ { get; }
    public double MaxX { get; }
    public double MaxY { get; }
    public double MaxZ { get; }

    public double SizeX => MaxX - MinX;
    public double SizeY => MaxY - MinY;
    public double SizeZ => MaxZ - MinZ;

    public double Volume => SizeX * SizeY * SizeZ;

    public double SurfaceArea => 2 * (SizeX * SizeY + SizeY * SizeZ + SizeZ * SizeX);

    /// <summary>True when the box has length in all three directions.</summary>
    public bool HasVolume => SizeX > Tolerance && SizeY > Tolerance && SizeZ > Tolerance;

    public XYZ Min => new(MinX, MinY, MinZ);
    public XYZ Max => new(MaxX, MaxY, MaxZ);
    public XYZ Centre => new((MinX + MaxX) / 2, (MinY + MaxY) / 2, (MinZ + MaxZ) / 2);

    /// <summary>The box spanned by a set of points.</summary>
    public static AxisBox Around(IEnumerable<XYZ> points)
    {
        double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
        double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
        var any = false;
        foreach (var p in points)
        {
            any = true;
            minX = Math.Min(minX, p.X);
            minY = Math.Min(minY, p.Y);
            minZ = Math.Min(minZ, p.Z);
            maxX = Math.Max(maxX, p.X);
            maxY = Math.Max(maxY, p.Y);
            maxZ = Math.Max(maxZ, p.Z);
        }
        if (!any)
        {
            throw new ArgumentException("No points to bound.", nameof(points));
        }
        return new AxisBox(minX, minY, minZ, maxX, maxY, maxZ);
    }

    /// <summary>
    /// A Revit bounding box in model coordinates. A rotated box transform is approximated by the axis-aligned box
    /// around its eight transformed corners (a plain approximation: the stand-in keeps no turned boxes).
    /// </summary>
    public static AxisBox FromBoundingBox(BoundingBoxXYZ box)
    {
        var local = new AxisBox(box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z);
        var transform = box.Transform;
        return transform is null || transform.IsIdentity ? local : local.Transformed(transform);
    }

    /// <summary>The eight corners, bit 0/1/2 of the index choosing max X/Y/Z.</summary>
    public XYZ[] Corners()
    {
        var corners = new XYZ[8];
        for (var i = 0; i < 8; i++)
        {
            corners[i] = new XYZ(
                (i & 1) == 0 ? MinX : MaxX,
                (i & 2) == 0 ? MinY : MaxY,
                (i & 4) == 0 ? MinZ : MaxZ);
        }
        return corners;
    }

    /// <summary>
    /// This box moved by <paramref name="transform"/>: exact for a translation; a rotation is approximated by the
    /// axis-aligned box around the transformed corners.
    /// </summary>
    public AxisBox Transformed(Transform transform)
    {
        var moved = new List<XYZ>(8);
        foreach (var corner in Corners())
        {
            moved.Add(transform.OfPoint(corner));
        }
        return Around(moved);
    }

    /// <summary>The common part of two boxes, or null when they share no volume.</summary>
    public AxisBox? Intersect(AxisBox other)
    {
        var box = new AxisBox(
            Math.Max(MinX, other.MinX), Math.Max(MinY, other.MinY), Math.Max(MinZ, other.MinZ),
            Math.Min(MaxX, other.MaxX), Math.Min(MaxY, other.MaxY), Math.Min(MaxZ, other.MaxZ));
        var overlaps = Math.Max(MinX, other.MinX) < Math.Min(MaxX, other.MaxX) - Tolerance
            && Math.Max(MinY, other.MinY) < Math.Min(MaxY, other.MaxY) - Tolerance
            && Math.Max(MinZ, other.MinZ) < Math.Min(MaxZ, other.MaxZ) - Tolerance;
        return overlaps ? box : null;
    }

    /// <summary>This box with <paramref name="cut"/> taken out: up to six disjoint boxes (slabs below and above in X, then Y, then Z).</summary>
    public List<AxisBox> Subtract(AxisBox cut)
    {
        var pieces = new List<AxisBox>(6);
        if (Intersect(cut) is not AxisBox common)
        {
            pieces.Add(this);
            return pieces;
        }
        // Slabs across X, outside the cut.
        AddIfSolid(pieces, new AxisBox(MinX, MinY, MinZ, common.MinX, MaxY, MaxZ));
        AddIfSolid(pieces, new AxisBox(common.MaxX, MinY, MinZ, MaxX, MaxY, MaxZ));
        // Within the cut's X span: slabs across Y.
        AddIfSolid(pieces, new AxisBox(common.MinX, MinY, MinZ, common.MaxX, common.MinY, MaxZ));
        AddIfSolid(pieces, new AxisBox(common.MinX, common.MaxY, MinZ, common.MaxX, MaxY, MaxZ));
        // Within the cut's X and Y span: slabs across Z.
        AddIfSolid(pieces, new AxisBox(common.MinX, common.MinY, MinZ, common.MaxX, common.MaxY, common.MinZ));
        AddIfSolid(pieces, new AxisBox(common.MinX, common.MinY, common.MaxZ, common.MaxX, common.MaxY, MaxZ));
        return pieces;
    }

    /// <summary>Boxes covering the same space as <paramref name="boxes"/> with no two overlapping; boxes with no volume are dropped.</summary>
    public static List<AxisBox> Disjoint(IEnumerable<AxisBox> boxes)
    {
        var result = new List<AxisBox>();
        foreach (var box in boxes)
        {
            if (!box.HasVolume)
            {
                continue;
            }
            var remaining = new List<AxisBox> { box };
            foreach (var kept in result)
            {
                var next = new List<AxisBox>();
                foreach (var piece in remaining)
                {
                    next.AddRange(piece.Subtract(kept));
                }
                remaining = next;
                if (remaining.Count == 0)
                {
                    break;
                }
            }
            result.AddRange(remaining);
        }
        return result;
    }

    /// <summary>The box around all of <paramref name="boxes"/>, or null when there are none.</summary>
    public static AxisBox? Union(IEnumerable<AxisBox> boxes)
    {
        AxisBox? all = null;
        foreach (var box in boxes)
        {
            all = all is AxisBox so
                ? new AxisBox(
                    Math.Min(so.MinX, box.MinX), Math.Min(so.MinY, box.MinY), Math.Min(so.MinZ, box.MinZ),
                    Math.Max(so.MaxX, box.MaxX), Math.Max(so.MaxY, box.MaxY), Math.Max(so.MaxZ, box.MaxZ))
                : box;
        }
        return all;
    }

    private static void AddIfSolid(List<AxisBox> pieces, AxisBox piece)
    {
        if (piece.HasVolume)
        {
            pieces.Add(piece);
        }
    }
}
