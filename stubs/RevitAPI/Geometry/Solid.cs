// A plain stand-in for Revit's API (Autodesk.Revit.DB.Solid): only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB;

/// <summary>
/// A body, approximated as a set of disjoint axis-aligned boxes in model coordinates (feet). Its volume, faces,
/// edges and bounding box are computed from those boxes.
/// </summary>
public class Solid : GeometryObject
{
    private readonly List<AxisBox> _boxes;

    /// <summary>
    /// The body made of <paramref name="boxes"/>, in model coordinates. Overlaps are counted once; a box with a
    /// rotated transform is approximated by the axis-aligned box around its turned corners; boxes with no
    /// volume are dropped.
    /// </summary>
    public Solid(IEnumerable<BoundingBoxXYZ> boxes)
        : this((boxes ?? throw new ArgumentNullException(nameof(boxes))).Where(b => b is not null).Select(AxisBox.FromBoundingBox))
    {
    }

    internal Solid(IEnumerable<AxisBox> boxes)
    {
        _boxes = AxisBox.Disjoint(boxes);
    }

    /// <summary>The disjoint boxes the body is made of.</summary>
    internal IReadOnlyList<AxisBox> Boxes => _boxes;

    /// <summary>The volume enclosed, in cubic feet.</summary>
    public double Volume => _boxes.Sum(b => b.Volume);

    /// <summary>The six faces of every box.</summary>
    public FaceArray Faces
    {
        get
        {
            var faces = new FaceArray();
            foreach (var box in _boxes)
            {
                foreach (var face in PlanarFace.OfBox(box))
                {
                    faces.Append(face);
                }
            }
            return faces;
        }
    }

    /// <summary>The twelve edges of every box.</summary>
    public EdgeArray Edges
    {
        get
        {
            var edges = new EdgeArray();
            foreach (var box in _boxes)
            {
                foreach (var edge in Edge.OfBox(box))
                {
                    edges.Append(edge);
                }
            }
            return edges;
        }
    }

    /// <summary>The box around the whole body, in model coordinates; an empty body gives a box at the origin.</summary>
    public BoundingBoxXYZ GetBoundingBox()
    {
        var all = AxisBox.Union(_boxes);
        return all is AxisBox box ? new BoundingBoxXYZ { Min = box.Min, Max = box.Max } : new BoundingBoxXYZ();
    }

    /// <summary>The centre of mass: the volume-weighted centre of the boxes.</summary>
    public XYZ ComputeCentroid()
    {
        var volume = Volume;
        if (volume <= 0)
        {
            throw new InvalidOperationException("The solid has no volume, so it has no centroid.");
        }
        var sum = XYZ.Zero;
        foreach (var box in _boxes)
        {
            sum = sum.Add(box.Centre.Multiply(box.Volume));
        }
        return sum.Divide(volume);
    }
}
