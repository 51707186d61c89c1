namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Where one scanned opening stands, as its row shows it: decided from the configuration in the
    /// order a reader needs it, a missing host first.
    /// </summary>
    public enum ScanRowState
    {
        /// <summary>A service was found in the opening and nothing about the row is in question.</summary>
        Established,

        /// <summary>The row carries something a person has to look at before it is relied on.</summary>
        NeedsReview,

        /// <summary>Nothing passes through the opening.</summary>
        Empty,

        /// <summary>No host was found, so the opening cannot be assessed at all.</summary>
        Blocked
    }
}
