namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// How a run meets its construction. The tool records only THAT the run straddles both faces of
    /// its construction, never the percentage; <see cref="ConfirmedThrough"/> therefore means straddling.
    /// </summary>
    public enum IntersectionOutcome {
        /// <summary>
        /// NoIntersection is a finding; a failed test is GeometryFailed, and BoundingBoxOnly is
        /// weaker than either confirmation.
        /// </summary>
        NoIntersection,
        ConfirmedThrough,
        ConfirmedPartial,
        BoundingBoxOnly,
        /// <summary>Crash or exception. Never collapsed into "no intersection".</summary>
        GeometryFailed
    }
}
