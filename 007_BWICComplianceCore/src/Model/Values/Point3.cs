using System;
using System.Globalization;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// A point in the host model's coordinates, in millimetres.
    /// </summary>
    public readonly struct Point3 {
        /// <summary>Creates the point from millimetre coordinates.</summary>
        /// <exception cref="ArgumentException">A coordinate is not a finite number.</exception>
        public Point3(double x, double y, double z) {
            if (!IsFinite(x) || !IsFinite(y) || !IsFinite(z)) {
                throw new ArgumentException("A point's coordinates must be finite numbers.");
            }
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>East-west coordinate, millimetres.</summary>
        public double X { get; }

        /// <summary>North-south coordinate, millimetres.</summary>
        public double Y { get; }

        /// <summary>Elevation, millimetres.</summary>
        public double Z { get; }

        /// <summary>A point given in Revit's internal unit, decimal feet.</summary>
        public static Point3 FromRevitFeet(double x, double y, double z) =>
            new Point3(x * Length.MillimetresPerFoot, y * Length.MillimetresPerFoot, z * Length.MillimetresPerFoot);

        /// <summary>The coordinates as text, millimetres.</summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "({0:0.#}, {1:0.#}, {2:0.#})", X, Y, Z);

        private static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
