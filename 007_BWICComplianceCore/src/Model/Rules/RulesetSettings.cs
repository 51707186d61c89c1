using System;
using System.Globalization;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// The engine-level settings of a ruleset: how much a length may miss its limit by, how sure a
    /// value must be for a match to be automatic, and what open limits, several services and
    /// unproven geometry mean.
    /// </summary>
    public sealed class RulesetSettings {
        /// <param name="lengthToleranceMillimetres">How far a length may pass a documented limit and still meet it.</param>
        /// <param name="minimumConfidenceForAutomaticMatch">The least confidence a value may have for a match to stand without a person.</param>
        /// <param name="unboundedDirectionPolicy">What a limit left open in one direction means.</param>
        /// <param name="multiServiceOpeningPolicy">What an opening carrying several services means.</param>
        /// <param name="unprovenGeometryPolicy">What geometry that could not be established means.</param>
        /// <exception cref="ArgumentOutOfRangeException">The tolerance is negative or not a finite number.</exception>
        public RulesetSettings(
            double lengthToleranceMillimetres, ParseConfidence minimumConfidenceForAutomaticMatch,
            UnboundedDirectionPolicy unboundedDirectionPolicy, MultiServicePolicy multiServiceOpeningPolicy,
            UnprovenGeometryPolicy unprovenGeometryPolicy) {
            // A negative tolerance would fail values that meet the limit exactly; an infinite or
            // undefined one would pass anything.
            if (double.IsNaN(lengthToleranceMillimetres) || double.IsInfinity(lengthToleranceMillimetres)
                || lengthToleranceMillimetres < 0.0)
                throw new ArgumentOutOfRangeException(nameof(lengthToleranceMillimetres), lengthToleranceMillimetres,
                    "'lengthToleranceMm' must be a finite number of millimetres, zero or more; "
                    + lengthToleranceMillimetres.ToString(CultureInfo.InvariantCulture) + " was given.");

            LengthToleranceMillimetres = lengthToleranceMillimetres;
            MinimumConfidenceForAutomaticMatch = minimumConfidenceForAutomaticMatch;
            UnboundedDirectionPolicy = unboundedDirectionPolicy;
            MultiServiceOpeningPolicy = multiServiceOpeningPolicy;
            UnprovenGeometryPolicy = unprovenGeometryPolicy;
        }

        /// <summary>
        /// The settings of a ruleset that states none: half a millimetre of tolerance, only exact
        /// values matched automatically, open limits and unproven geometry sent for review, and
        /// several services reported rather than refused.
        /// </summary>
        public static RulesetSettings Default { get; } = new RulesetSettings(
            0.5, ParseConfidence.Exact, UnboundedDirectionPolicy.ReviewRequired, MultiServicePolicy.Diagnostic,
            UnprovenGeometryPolicy.ReviewRequired);

        /// <summary>How far a length may pass a documented limit and still meet it, in millimetres.</summary>
        public double LengthToleranceMillimetres { get; }

        /// <summary>The least confidence a value may have for a match to stand without a person.</summary>
        public ParseConfidence MinimumConfidenceForAutomaticMatch { get; }

        /// <summary>What a limit left open in one direction means.</summary>
        public UnboundedDirectionPolicy UnboundedDirectionPolicy { get; }

        /// <summary>What an opening carrying several services means.</summary>
        public MultiServicePolicy MultiServiceOpeningPolicy { get; }

        /// <summary>What geometry that could not be established means.</summary>
        public UnprovenGeometryPolicy UnprovenGeometryPolicy { get; }

        /// <summary>
        /// True when these settings pass nothing <paramref name="other"/> would not: no wider a
        /// tolerance, no lower a confidence, open limits read as no constraint only where the other
        /// does too, and several services sent for review wherever the other sends them.
        /// </summary>
        public bool IsAtLeastAsStrictAs(RulesetSettings other) {
            if (other == null) throw new ArgumentNullException(nameof(other));

            if (LengthToleranceMillimetres > other.LengthToleranceMillimetres) return false;
            // A lower confidence value is the weaker one.
            if (MinimumConfidenceForAutomaticMatch < other.MinimumConfidenceForAutomaticMatch) return false;
            if (UnboundedDirectionPolicy == UnboundedDirectionPolicy.NoConstraint
                && other.UnboundedDirectionPolicy != UnboundedDirectionPolicy.NoConstraint) return false;
            if (MultiServiceOpeningPolicy != MultiServicePolicy.HumanReviewAlways
                && other.MultiServiceOpeningPolicy == MultiServicePolicy.HumanReviewAlways) return false;
            return true;
        }
    }
}
