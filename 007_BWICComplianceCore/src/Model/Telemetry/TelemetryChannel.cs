namespace BWICCompliance.Core.Model.Telemetry {
    /// <summary>The two kinds of anonymous data a person may agree to share, each on its own.</summary>
    public enum TelemetryChannel {
        /// <summary>Which features are used, and how often.</summary>
        Usage,
        /// <summary>What went wrong, distilled from an error with anything identifying removed.</summary>
        Diagnostics
    }
}
