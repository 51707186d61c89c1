namespace BWICCompliance.Core.Model.Reporting {
    /// <summary>
    /// One titled block of a report: finished text, with what is shown beside its title and
    /// whether it opens by itself. Any window, or plain text, renders it the same way.
    /// </summary>
    public sealed class ReportSection {
        /// <summary>Creates a section.</summary>
        /// <param name="title">The heading.</param>
        /// <param name="body">The finished text under it.</param>
        /// <param name="badge">A short figure shown beside the heading, or null for none.</param>
        /// <param name="severity">How strongly the section asks to be looked at.</param>
        /// <param name="startsExpanded">Whether the section is open when first shown.</param>
        public ReportSection(
            string title,
            string body,
            string? badge = null,
            ReportSeverity severity = ReportSeverity.Neutral,
            bool startsExpanded = false) {
            Title = title ?? string.Empty;
            Body = body ?? string.Empty;
            // A blank badge is no badge, so a renderer never draws an empty pill.
            Badge = string.IsNullOrWhiteSpace(badge) ? null : badge;
            Severity = severity;
            StartsExpanded = startsExpanded;
        }

        /// <summary>The heading.</summary>
        public string Title { get; }

        /// <summary>The finished text under the heading.</summary>
        public string Body { get; }

        /// <summary>A short figure shown beside the heading, or null for none.</summary>
        public string? Badge { get; }

        /// <summary>How strongly the section asks to be looked at.</summary>
        public ReportSeverity Severity { get; }

        /// <summary>Whether the section is open when first shown.</summary>
        public bool StartsExpanded { get; }
    }
}
