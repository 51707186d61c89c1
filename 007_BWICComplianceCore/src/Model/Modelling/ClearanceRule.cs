namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// The two alternative clearance rules.
    /// </summary>
    public enum ClearanceRule {
        /// <summary>The gap around the service in the opening.</summary>
        AnnularGap,
        /// <summary>Smallest clear distance to the solid, however shaped.</summary>
        MinimumClearance
    }
}
