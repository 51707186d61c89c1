namespace BWICCompliance.Core.Configuration {
    /// <summary>What the scan command gathers from.</summary>
    public enum ScanCoverage {
        /// <summary>Only what is drawn in the active view.</summary>
        ActiveView,
        /// <summary>The whole model rather than the active view.</summary>
        WholeModel
    }
}
