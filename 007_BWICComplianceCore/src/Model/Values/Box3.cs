using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// An axis-aligned box in the host model's coordinates, in millimetres.
    /// </summary>
    public readonly struct Box3 {
        /// <summary>Creates the box from its two opposite corners.</summary>
        /// <exception cref="ArgumentException"><paramref name="min"/> lies beyond
        /// <paramref name="max"/> on some axis.</exception>
        public Box3(Point3 min, Point3 max) {
            // A flat box (equal on one axis) is allowed: a face or a line still has a place.
            if (min.X > max.X || min.Y > max.Y || min.Z > max.Z) {
                throw new ArgumentException("A box's minimum corner must not lie beyond its maximum corner: " + min + " to " + max + ".");
            }
            Min = min;
            Max = max;
        }

        /// <summary>The corner with the smallest coordinates.</summary>
        public Point3 Min { get; }

        /// <summary>The corner with the largest coordinates.</summary>
        public Point3 Max { get; }

        /// <summary>The point halfway between the corners.</summary>
        public Point3 Centre => new Point3((Min.X + Max.X) / 2d, (Min.Y + Max.Y) / 2d, (Min.Z + Max.Z) / 2d);

        /// <summary>The smallest box that holds every point given.</summary>
        /// <exception cref="ArgumentNullException"><paramref name="points"/> is null.</exception>
        /// <exception cref="ArgumentException">There are no points.</exception>
        public static Box3 Bounding(IEnumerable<Point3> points) {
            if (points == null) {
                throw new ArgumentNullException(nameof(points));
            }

            bool any = false;
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            foreach (Point3 point in points) {
                any = true;
                minX = Math.Min(minX, point.X);
                minY = Math.Min(minY, point.Y);
                minZ = Math.Min(minZ, point.Z);
                maxX = Math.Max(maxX, point.X);
                maxY = Math.Max(maxY, point.Y);
                maxZ = Math.Max(maxZ, point.Z);
            }

            if (!any) {
                throw new ArgumentException("A box cannot be bounded around no points.", nameof(points));
            }

            return new Box3(new Point3(minX, minY, minZ), new Point3(maxX, maxY, maxZ));
        }

        /// <summary>
        /// True when the other box comes within <paramref name="margin"/> of this one on every
        /// axis. Boxes that touch intersect at a zero margin.
        /// </summary>
        public bool Intersects(Box3 other, Length margin) {
            double reach = margin.Millimetres;
            // Apart on any one axis by more than the margin means apart altogether.
            return other.Min.X <= Max.X + reach && Min.X <= other.Max.X + reach
                && other.Min.Y <= Max.Y + reach && Min.Y <= other.Max.Y + reach
                && other.Min.Z <= Max.Z + reach && Min.Z <= other.Max.Z + reach;
        }

        /// <summary>
        /// The two largest of the three sides, whatever axes they lie on: the face of an opening
        /// whose orientation is not known.
        /// </summary>
        public FaceExtents GetFaceExtents() {
            double[] sides = SortedSides();
            // Example: a 600 x 200 x 300 box gives a 600 x 300 face and a 200 depth.
            return new FaceExtents(Length.FromMillimetres(sides[2]), Length.FromMillimetres(sides[1]));
        }

        /// <summary>The shortest of the three sides: the depth of an opening through a construction.</summary>
        public Length SmallestExtent() => Length.FromMillimetres(SortedSides()[0]);

        /// <summary>The corners as text, millimetres.</summary>
        public override string ToString() => Min + " to " + Max;

        private double[] SortedSides() {
            var sides = new[] { Max.X - Min.X, Max.Y - Min.Y, Max.Z - Min.Z };
            Array.Sort(sides);
            return sides;
        }
    }
}
