namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// The outcome of one check, and the thing the tally is built from. A check needs to say when
    /// not enough is known rather than treat the absence of a finding as a pass.
    /// </summary>
    public enum CheckVerdict {
        /// <summary>Not enough is known to say. Does not find against the host.</summary>
        Indeterminate,
        /// <summary>At least one blocking match.</summary>
        Fail,
        /// <summary>Ruled out. Not counted as a pass.</summary>
        NotApplicable,
        /// <summary>
        /// Only Pass is a positive finding; Indeterminate and NotApplicable must not be tallied as
        /// one.
        /// </summary>
        Pass
    }
}
