// A plain stand-in for Revit's API (Autodesk.Revit.DB.Arc): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A part of a circle.</summary>
public class Arc : Curve
{
    // Points per full turn when the arc is tessellated.
    private const int SegmentsPerTurn = 72;

    private readonly XYZ _center;
    private readonly double _radius;
    private readonly double _startAngle;
    private readonly double _endAngle;
    private readonly XYZ _xAxis;
    private readonly XYZ _yAxis;

    private Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
    {
        _center = center;
        _radius = radius;
        _startAngle = startAngle;
        _endAngle = endAngle;
        _xAxis = xAxis;
        _yAxis = yAxis;
    }

    /// <summary>The arc about <paramref name="center"/> from <paramref name="startAngle"/> to <paramref name="endAngle"/> (radians), measured from <paramref name="xAxis"/> towards <paramref name="yAxis"/>.</summary>
    public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
    {
        if (center is null || xAxis is null || yAxis is null)
        {
            throw new ArgumentNullException(center is null ? nameof(center) : xAxis is null ? nameof(xAxis) : nameof(yAxis));
        }
        if (radius <= 0)
        {
            throw new ArgumentException("The radius of an arc must be positive.", nameof(radius));
        }
        if (endAngle <= startAngle)
        {
            throw new ArgumentException("The end angle of an arc must be greater than its start angle.", nameof(endAngle));
        }
        return new Arc(center, radius, startAngle, endAngle, xAxis.Normalize(), yAxis.Normalize());
    }

    /// <summary>Points along the arc, at most five degrees apart.</summary>
    public override IList<XYZ> Tessellate()
    {
        var segments = Math.Max(1, (int)Math.Ceiling((_endAngle - _startAngle) / (2 * Math.PI) * SegmentsPerTurn));
        var points = new List<XYZ>(segments + 1);
        for (var i = 0; i <= segments; i++)
        {
            points.Add(PointAt(_startAngle + (_endAngle - _startAngle) * i / segments));
        }
        return points;
    }

    private protected override XYZ Start => PointAt(_startAngle);

    private protected override XYZ End => PointAt(_endAngle);

    private XYZ PointAt(double angle) =>
        _center.Add(_xAxis.Multiply(_radius * Math.Cos(angle))).Add(_yAxis.Multiply(_radius * Math.Sin(angle)));
}
