namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// Where a product or manufacturer sits in its review, independent of whether the data is complete
    /// or current.
    /// </summary>
    public enum LifecycleState {
        /// <summary>
        /// Draft is first, so a new record starts unreviewed.
        /// </summary>
        Draft,
        PendingReview,
        Verified,
        /// <summary>A verification decision returned the record for correction.</summary>
        Rejected,
        Archived
    }
}
