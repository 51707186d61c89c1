using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Export
{
    /// <summary>
    /// The data an export renders – built in memory, rendered by the writers.
    /// </summary>
    public sealed class ComplianceSchedule
    {
        /// <summary>
        /// Null lists become empty, so callers can count and loop without checks. A null context
        /// becomes RunContext.None. Truncation stays null, which means the schedule was not cut
        /// short.
        /// </summary>
        public ComplianceSchedule(
            IReadOnlyList<ScheduleRow> rows,
            IReadOnlyList<EvidenceRow> evidence,
            IReadOnlyList<PenetrationRow> penetrations,
            RunContext context,
            DateTimeOffset generatedUtc,
            bool containsDemoData,
            ScheduleTruncation truncation = null,
            IReadOnlyList<ResponsibilityRow> responsibility = null)
        {
            Rows = rows ?? Array.Empty<ScheduleRow>();
            Evidence = evidence ?? Array.Empty<EvidenceRow>();
            Penetrations = penetrations ?? Array.Empty<PenetrationRow>();
            Context = context ?? RunContext.None;
            GeneratedUtc = generatedUtc;
            ContainsDemoData = containsDemoData;
            Truncation = truncation;
            Responsibility = responsibility ?? Array.Empty<ResponsibilityRow>();
        }

        public IReadOnlyList<ScheduleRow> Rows { get; }

        public IReadOnlyList<EvidenceRow> Evidence { get; }

        public IReadOnlyList<PenetrationRow> Penetrations { get; }

        public RunContext Context { get; }

        public DateTimeOffset GeneratedUtc { get; }

        public bool ContainsDemoData { get; }

        /// <summary>
        /// Non-null when the schedule was cut short; its banner heads the preamble.
        /// </summary>
        public ScheduleTruncation Truncation { get; }

        /// <summary>
        /// The RESPONSIBILITY attachment – one row per (opening, MEP model) pair for
        /// every opening that reported Outside Tested Scope, Review Required or
        /// Insufficient Data. Empty when there were none, and the section is then left
        /// out rather than carrying a heading over nothing.
        /// </summary>
        public IReadOnlyList<ResponsibilityRow> Responsibility { get; }

        /// <summary>Distinct openings covered by the schedule.</summary>
        public int ResultCount
        {
            // An opening can appear on several rows, so this counts distinct ids. Rows A, A, B
            // give 2. The comparison is ordinal, so "B1" and "b1" count as two, and blank ids are
            // not counted at all.
            get
            {
                var ids = new HashSet<string>(StringComparer.Ordinal);
                foreach (var row in Rows)
                    if (!string.IsNullOrWhiteSpace(row.OpeningId)) ids.Add(row.OpeningId);
                return ids.Count;
            }
        }

        /// <summary>The preamble as cell lists.</summary>
        public IReadOnlyList<string[]> Preamble()
        {
            var lines = new List<string[]>
            {
                new[] { "BWIC Compliance Schedule" },
            };

            // Added straight after the title, so a cut-short schedule says so before any other
            // line.
            if (Truncation != null) lines.Add(new[] { "WARNING", Truncation.Banner() });

            lines.AddRange(new[]
            {
                new[] { "Generated", GeneratedUtc.ToString("yyyy-MM-dd HH:mm:ss'Z'", CultureInfo.InvariantCulture) },
                new[] { "Note", "\"Matches Tested System\" means the modelled configuration falls within the documented scope of a verified record in this library. " +
                                "It is not a statement of legal compliance, and it does not replace inspection or professional judgement." },
            });

            if (!string.IsNullOrWhiteSpace(Context.RulesetReference))
                lines.Add(new[] { "Ruleset", Context.RulesetReference });

            // Plugin and library versions are written together or not at all.
            if (Context.Versions != null)
            {
                lines.Add(new[] { "Plugin", Context.Versions.PluginVersion });
                lines.Add(new[] { "Library", Context.Versions.DatabaseVersion });
            }

            // Written only when lower confidence was accepted, so the reason code it names is
            // explained wherever it can occur.
            if (Context.Acceptance != null && Context.Acceptance.AcceptLowerConfidence)
            {
                lines.Add(new[]
                {
                    "Project acceptance",
                    Context.Acceptance.Describe() +
                    " Rows reached that way carry the reason code MATCHES_TESTED_SYSTEM_LOWERED_CONFIDENCE.",
                });
            }

            // The demo warning comes last in the preamble, just above the first rows that may cite
            // the placeholder record.
            if (ContainsDemoData)
                lines.Add(new[] { "WARNING", "DEMO DATA — NOT FOR CONSTRUCTION — a placeholder record reached this schedule. Rows citing it state no real product and must not be used for construction." });

            return lines;
        }
    }
}
