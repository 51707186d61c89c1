namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>The state of a trial licence.</summary>
    public enum TrialStatus {
        /// <summary>
        /// Unknown is first, so an unset trial is not treated as active.
        /// </summary>
        Unknown,
        Active,
        Expired,
        CheckLimitReached
    }
}
