namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>Whether a licence is available on this machine.</summary>
    public enum LicenceAvailability {
        /// <summary>
        /// NotActivated is first, so an unset value is never read as licensed.
        /// </summary>
        NotActivated,
        Licensed,
        Expired,
        Unconfirmed
    }
}
