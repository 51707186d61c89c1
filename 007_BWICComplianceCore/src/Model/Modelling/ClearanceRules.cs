using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// Which of the two clearance rules an opening's shape is read by. Only a circular opening has
    /// an annulus around its service; every other shape, and a shape not established, is read by
    /// the smallest clear distance to its edges.
    /// </summary>
    public static class ClearanceRules {
        /// <summary>The rule an opening of this shape is read by.</summary>
        public static ClearanceRule For(OpeningShape shape) {
            return shape == OpeningShape.Circular ? ClearanceRule.AnnularGap : ClearanceRule.MinimumClearance;
        }

        /// <summary>True when an opening of this shape has an annular gap to state.</summary>
        public static bool UsesAnnularGap(OpeningShape shape) {
            return For(shape) == ClearanceRule.AnnularGap;
        }
    }
}
