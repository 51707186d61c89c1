namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// The five user-facing outcomes.
    /// </summary>
    public enum ComplianceStatus {
        /// <summary>
        /// Order runs from least known to compliant; inserting a member renumbers those after it.
        /// </summary>
        InsufficientData,
        NoTestedSystemFound,
        NonCompliant,
        ReviewRequired,
        Compliant
    }
}
