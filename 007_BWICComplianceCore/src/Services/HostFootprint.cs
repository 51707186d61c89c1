using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The room a candidate host takes up, in host millimetres: its plan shape between the bottom
    /// and top of its box.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A straight wall is its axis and width, so a wall at 45° is the strip it really is and not the
    /// square its box would claim. Anything else is its box.
    /// </para>
    /// <para>
    /// Every test here works in the footprint's own frame: along the wall, across it, and up. For a box
    /// the frame is the box's own axes, and its thickness is whichever extent is smallest.
    /// </para>
    /// </remarks>
    public sealed class HostFootprint
    {
        /// <summary>A wall shorter than this along its axis is read as its box; it has no direction to speak of.</summary>
        private const double ShortestAxisMillimetres = 1d;

        private readonly double _originX;
        private readonly double _originY;
        private readonly double _alongX;
        private readonly double _alongY;
        private readonly double _length;

        private HostFootprint(Box3 box, bool isWall, double originX, double originY, double alongX, double alongY, double length, double width)
        {
            Box = box;
            IsWall = isWall;
            _originX = originX;
            _originY = originY;
            _alongX = alongX;
            _alongY = alongY;
            _length = length;
            WidthMillimetres = width;
        }

        /// <summary>The host's bounding box.</summary>
        public Box3 Box { get; }

        /// <summary>True when the footprint is a straight wall's axis and width rather than its box.</summary>
        public bool IsWall { get; }

        /// <summary>
        /// The wall's width for a wall; for a box, the smallest of its three extents, which is the
        /// way through it.
        /// </summary>
        public double WidthMillimetres { get; }

        /// <summary>How tall the host stands: its box's vertical extent.</summary>
        public double HeightMillimetres => Box.Max.Z - Box.Min.Z;

        /// <summary>The footprint of anything that is not a straight wall: its box.</summary>
        public static HostFootprint FromBox(Box3 box)
        {
            double dx = box.Max.X - box.Min.X;
            double dy = box.Max.Y - box.Min.Y;
            double dz = box.Max.Z - box.Min.Z;
            return new HostFootprint(box, false, 0d, 0d, 0d, 0d, 0d, Math.Min(dx, Math.Min(dy, dz)));
        }

        /// <summary>
        /// The footprint of a straight wall: the strip of <paramref name="widthMillimetres"/> centred on
        /// the axis from <paramref name="start"/> to <paramref name="end"/>, between the bottom and top
        /// of <paramref name="box"/>.
        /// </summary>
        /// <remarks>
        /// An axis with no length or a width that is not positive describes no strip, so the box is
        /// used instead.
        /// </remarks>
        public static HostFootprint FromWall(Box3 box, Point3 start, Point3 end, double widthMillimetres)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double length = Math.Sqrt((dx * dx) + (dy * dy));
            if (length < ShortestAxisMillimetres || !(widthMillimetres > 0d) || double.IsInfinity(widthMillimetres))
            {
                return FromBox(box);
            }

            return new HostFootprint(box, true, start.X, start.Y, dx / length, dy / length, length, widthMillimetres);
        }

        /// <summary>
        /// Whether the plan position (<paramref name="x"/>, <paramref name="y"/>) lies on the footprint,
        /// widened by <paramref name="toleranceMillimetres"/> on every side.
        /// </summary>
        public bool ContainsInPlan(double x, double y, double toleranceMillimetres)
        {
            if (!IsWall)
            {
                return Within(x, Box.Min.X, Box.Max.X, toleranceMillimetres)
                    && Within(y, Box.Min.Y, Box.Max.Y, toleranceMillimetres);
            }

            Frame(x, y, out double along, out double across);
            // The body of a wall reaches half its width past the end of its axis, because two walls
            // meeting at a corner have axes that stop at the corner's centre.
            double half = WidthMillimetres / 2d;
            return along >= -half - toleranceMillimetres
                && along <= _length + half + toleranceMillimetres
                && Math.Abs(across) <= half + toleranceMillimetres;
        }

        /// <summary>
        /// How deep inside the footprint <paramref name="point"/> sits, across the way through it: 1 on
        /// the mid-plane, 0 on a face. NaN when the point is outside it, after widening every side by
        /// <paramref name="toleranceMillimetres"/>; a point in the widened margin scores 0.
        /// </summary>
        public double Depth(Point3 point, double toleranceMillimetres)
        {
            double tolerance = Math.Max(0d, toleranceMillimetres);
            if (!Within(point.Z, Box.Min.Z, Box.Max.Z, tolerance) || !ContainsInPlan(point.X, point.Y, tolerance))
            {
                return double.NaN;
            }

            double offset;
            double half;
            if (IsWall)
            {
                Frame(point.X, point.Y, out _, out double across);
                offset = Math.Abs(across);
                half = WidthMillimetres / 2d;
            }
            else
            {
                // The way through a box is its thinnest extent: the vertical for a slab, across the
                // wall for a box-shaped wall.
                ThinnestAxis(point, out offset, out half);
            }

            if (half <= 0d)
            {
                // A footprint with no thickness holds a point only on its single plane.
                return 0d;
            }

            double depth = 1d - (offset / half);
            return Math.Max(0d, Math.Min(1d, depth));
        }

        /// <summary>
        /// The distance along the axis from its start and the signed distance across it, for a wall.
        /// </summary>
        private void Frame(double x, double y, out double along, out double across)
        {
            double px = x - _originX;
            double py = y - _originY;
            along = (px * _alongX) + (py * _alongY);
            // The normal is the axis turned a quarter to the left.
            across = (py * _alongX) - (px * _alongY);
        }

        private void ThinnestAxis(Point3 point, out double offset, out double half)
        {
            double dx = Box.Max.X - Box.Min.X;
            double dy = Box.Max.Y - Box.Min.Y;
            double dz = Box.Max.Z - Box.Min.Z;

            // On a tie the vertical wins, then Y, so a cube-shaped box is read the way a slab is.
            if (dz <= dx && dz <= dy)
            {
                half = dz / 2d;
                offset = Math.Abs(point.Z - ((Box.Min.Z + Box.Max.Z) / 2d));
            }
            else if (dy <= dx)
            {
                half = dy / 2d;
                offset = Math.Abs(point.Y - ((Box.Min.Y + Box.Max.Y) / 2d));
            }
            else
            {
                half = dx / 2d;
                offset = Math.Abs(point.X - ((Box.Min.X + Box.Max.X) / 2d));
            }
        }

        private static bool Within(double value, double min, double max, double tolerance)
        {
            return value >= min - tolerance && value <= max + tolerance;
        }
    }
}
