namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>The state of a licence.</summary>
    public enum LicenceStatus {
        /// <summary>
        /// Unknown is first, so an unset status never reads as active.
        /// </summary>
        Unknown,
        Active,
        Expired,
        Suspended,
        Cancelled,
        Pending
    }
}
