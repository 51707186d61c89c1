namespace BWICCompliance.Core.Model.Reporting {
    /// <summary>
    /// One headline figure of a report, shown as a card: what it counts, the count, and a line
    /// under it, each with its own severity.
    /// </summary>
    public sealed class ReportTile {
        /// <summary>Creates a tile.</summary>
        /// <param name="title">What the figure counts.</param>
        /// <param name="value">The figure, as shown.</param>
        /// <param name="caption">A line under the figure, or null for none.</param>
        /// <param name="severity">How strongly the tile asks to be looked at.</param>
        public ReportTile(string title, string value, string? caption, ReportSeverity severity = ReportSeverity.Neutral) {
            Title = title ?? string.Empty;
            Value = value ?? string.Empty;
            Caption = string.IsNullOrWhiteSpace(caption) ? null : caption;
            Severity = severity;
        }

        /// <summary>What the figure counts.</summary>
        public string Title { get; }

        /// <summary>The figure, as shown.</summary>
        public string Value { get; }

        /// <summary>A line under the figure, or null for none.</summary>
        public string? Caption { get; }

        /// <summary>How strongly the tile asks to be looked at.</summary>
        public ReportSeverity Severity { get; }
    }
}
