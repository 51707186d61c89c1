namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// Whether a service's insulation carries on through the opening or stops at it.
    /// </summary>
    public enum InsulationContinuity {
        /// <summary>
        /// Unknown is first, so an unset value never claims either arrangement.
        /// </summary>
        Unknown,
        /// <summary>The insulation passes through the opening with the service.</summary>
        ContinuousThroughOpening,
        /// <summary>The insulation stops at the opening; the seal is made to the bare service.</summary>
        InterruptedAtOpening,
        /// <summary>There is no insulation for continuity to describe.</summary>
        NotApplicable
    }
}
