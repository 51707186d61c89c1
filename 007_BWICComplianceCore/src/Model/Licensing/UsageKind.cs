namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>What a metered use of the licence is counted as.</summary>
    public enum UsageKind {
        /// <summary>A Scan Model run, counted against the checks allowed.</summary>
        Check,
        /// <summary>An export.</summary>
        Export
    }
}
