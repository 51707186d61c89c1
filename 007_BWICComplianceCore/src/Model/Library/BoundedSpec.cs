using System.Globalization;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// A documented limit held as a range: a minimum, a maximum, both or neither. An absent end means
    /// the documentation states no limit in that direction, which is not the same as a limit of zero.
    /// </summary>
    /// <remarks>
    /// The default value states no limit on either side, so a field nobody filled in asserts nothing.
    /// A minimum above the maximum is kept as stated (it matches nothing) rather than refused here;
    /// the validator and the data-pack reader report it.
    /// </remarks>
    public struct BoundedSpec {
        private BoundedSpec(double? minimum, double? maximum) {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>No limit stated in either direction.</summary>
        public static BoundedSpec Unbounded => default(BoundedSpec);

        /// <summary>A range with the given ends; a null end is open.</summary>
        public static BoundedSpec Create(double? minimum, double? maximum) => new BoundedSpec(minimum, maximum);

        /// <summary>An upper limit only, such as a largest permitted count or fill.</summary>
        public static BoundedSpec UpTo(double maximum) => new BoundedSpec(null, maximum);

        /// <summary>The lower limit, or null when the documentation states none.</summary>
        public double? Minimum { get; }

        /// <summary>The upper limit, or null when the documentation states none.</summary>
        public double? Maximum { get; }

        /// <summary>True when neither end is stated.</summary>
        public bool IsUnbounded => !Minimum.HasValue && !Maximum.HasValue;

        /// <summary>True when both ends are stated.</summary>
        public bool IsFullyBounded => Minimum.HasValue && Maximum.HasValue;

        /// <summary>
        /// Whether <paramref name="value"/> lies within the range. A stated end that the value passes
        /// beyond (by more than <paramref name="tolerance"/>) is a definite no. A value within every
        /// stated end but facing an open one is a yes only when the policy reads an open end as no
        /// constraint; otherwise the question is left open. A missing value is always left open.
        /// </summary>
        public Trilean Covers(double? value, UnboundedDirectionPolicy policy, double tolerance = 0.0) {
            if (!value.HasValue) return Trilean.Indeterminate;

            // A negative tolerance would tighten the documented limit; it is read as none.
            double slack = tolerance > 0.0 ? tolerance : 0.0;
            if (Minimum.HasValue && value.Value < Minimum.Value - slack) return Trilean.False;
            if (Maximum.HasValue && value.Value > Maximum.Value + slack) return Trilean.False;

            if (IsFullyBounded) return Trilean.True;
            return policy == UnboundedDirectionPolicy.NoConstraint ? Trilean.True : Trilean.Indeterminate;
        }

        /// <summary>
        /// The range in words: "100–150 mm", "at least 50 mm", "up to 200 mm", "100 mm" when both
        /// ends are equal, and "no limit stated" when neither end is. An empty unit leaves the
        /// number bare.
        /// </summary>
        public string Describe(string unit) {
            if (IsUnbounded) return "no limit stated";

            string suffix = string.IsNullOrWhiteSpace(unit) ? string.Empty : " " + unit.Trim();
            if (IsFullyBounded) {
                return Minimum.Value == Maximum.Value
                    ? Number(Minimum.Value) + suffix
                    : Number(Minimum.Value) + "–" + Number(Maximum.Value) + suffix;
            }

            return Minimum.HasValue
                ? "at least " + Number(Minimum.Value) + suffix
                : "up to " + Number(Maximum.Value) + suffix;
        }

        private static string Number(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
