using System;
using System.Globalization;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// A distance, held in millimetres. Negative values are allowed: a clearance below zero is an
    /// overlap, not an error.
    /// </summary>
    public readonly struct Length : IEquatable<Length>, IComparable<Length> {
        /// <summary>Millimetres in one foot, Revit's internal length unit.</summary>
        public const double MillimetresPerFoot = 304.8;

        private Length(double millimetres) {
            Millimetres = millimetres;
        }

        /// <summary>The distance in millimetres.</summary>
        public double Millimetres { get; }

        /// <summary>No distance at all.</summary>
        public static Length Zero => default(Length);

        /// <summary>A distance stated in millimetres.</summary>
        /// <exception cref="ArgumentException">The value is not a finite number.</exception>
        public static Length FromMillimetres(double millimetres) {
            if (double.IsNaN(millimetres) || double.IsInfinity(millimetres)) {
                throw new ArgumentException("A length must be a finite number of millimetres.", nameof(millimetres));
            }
            return new Length(millimetres);
        }

        /// <summary>A distance in Revit's internal unit, decimal feet, converted to millimetres.</summary>
        /// <exception cref="ArgumentException">The value is not a finite number.</exception>
        public static Length FromRevitFeet(double feet) {
            if (double.IsNaN(feet) || double.IsInfinity(feet)) {
                throw new ArgumentException("A length must be a finite number of feet.", nameof(feet));
            }
            // 1 ft is exactly 304.8 mm, so 0.5 ft gives 152.4 mm.
            return new Length(feet * MillimetresPerFoot);
        }

        /// <inheritdoc/>
        public bool Equals(Length other) => Millimetres.Equals(other.Millimetres);

        /// <inheritdoc/>
        public override bool Equals(object? obj) => obj is Length other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => Millimetres.GetHashCode();

        /// <inheritdoc/>
        public int CompareTo(Length other) => Millimetres.CompareTo(other.Millimetres);

        /// <summary>The distance as text, e.g. "12.5 mm".</summary>
        public override string ToString() =>
            Millimetres.ToString("0.#", CultureInfo.InvariantCulture) + " mm";

        public static bool operator ==(Length left, Length right) => left.Equals(right);
        public static bool operator !=(Length left, Length right) => !left.Equals(right);
        public static bool operator <(Length left, Length right) => left.Millimetres < right.Millimetres;
        public static bool operator >(Length left, Length right) => left.Millimetres > right.Millimetres;
        public static bool operator <=(Length left, Length right) => left.Millimetres <= right.Millimetres;
        public static bool operator >=(Length left, Length right) => left.Millimetres >= right.Millimetres;
    }
}
