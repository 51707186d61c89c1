namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// Where a rolled-up status sits on the report's red, amber and green scale. The absence of a result
    /// is never an assurance, so it is its own bucket rather than falling into Amber.
    /// </summary>
    public enum RagBucket {
        Green,
        Amber,
        Red,
        /// <summary>
        /// Unresolved differs from NoData: there was something to appraise but no settled result.
        /// </summary>
        Unresolved,
        /// <summary>No data to appraise at all.</summary>
        NoData
    }
}
