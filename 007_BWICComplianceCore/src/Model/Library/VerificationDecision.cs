namespace BWICCompliance.Core.Model.Library {
    /// <summary>The outcome of a person's review of a record.</summary>
    public enum VerificationDecision {
        /// <summary>
        /// Rejected and ChangesRequested are separate outcomes of one review.
        /// </summary>
        Approved,
        Rejected,
        ChangesRequested
    }
}
