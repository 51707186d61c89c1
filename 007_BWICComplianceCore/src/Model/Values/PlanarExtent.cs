using System;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// A service's silhouette in one plane: a core rectangle, grown on every side by a radius.
    /// A round service is a point core with its radius; a rectangular one is its rectangle with
    /// no radius. Coordinates are millimetres in the plane's own XY frame.
    /// </summary>
    public readonly struct PlanarExtent {
        /// <summary>Creates the silhouette from its core rectangle and its radius.</summary>
        /// <exception cref="ArgumentException">The core's minimum lies beyond its maximum, the radius
        /// is negative, or a value is not a finite number.</exception>
        public PlanarExtent(double coreMinX, double coreMinY, double coreMaxX, double coreMaxY, double radius = 0d) {
            if (!IsFinite(coreMinX) || !IsFinite(coreMinY) || !IsFinite(coreMaxX) || !IsFinite(coreMaxY) || !IsFinite(radius)) {
                throw new ArgumentException("A silhouette's coordinates and radius must be finite numbers.");
            }
            if (coreMinX > coreMaxX || coreMinY > coreMaxY) {
                throw new ArgumentException("A silhouette's core minimum must not lie beyond its maximum.");
            }
            if (radius < 0d) {
                throw new ArgumentException("A silhouette's radius must not be negative.", nameof(radius));
            }
            CoreMinX = coreMinX;
            CoreMinY = coreMinY;
            CoreMaxX = coreMaxX;
            CoreMaxY = coreMaxY;
            Radius = radius;
        }

        /// <summary>The core rectangle's smallest X, millimetres.</summary>
        public double CoreMinX { get; }

        /// <summary>The core rectangle's smallest Y, millimetres.</summary>
        public double CoreMinY { get; }

        /// <summary>The core rectangle's largest X, millimetres.</summary>
        public double CoreMaxX { get; }

        /// <summary>The core rectangle's largest Y, millimetres.</summary>
        public double CoreMaxY { get; }

        /// <summary>How far the silhouette reaches beyond its core on every side, millimetres.</summary>
        public double Radius { get; }

        /// <summary>
        /// The silhouette with <paramref name="perSide"/> added all round, as a wrapping of
        /// insulation adds to a service. The radius grows and the core stays, so a rectangle's
        /// corners round off as a real wrapping's outer surface does.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="perSide"/> is negative or not finite.</exception>
        public PlanarExtent GrownBy(double perSide) {
            if (!IsFinite(perSide) || perSide < 0d) {
                throw new ArgumentException("A silhouette can only grow by a finite, non-negative amount.", nameof(perSide));
            }
            return new PlanarExtent(CoreMinX, CoreMinY, CoreMaxX, CoreMaxY, Radius + perSide);
        }

        private static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
