using System;
using System.Linq;
using System.Text;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Turns a <see cref="BwicDetectionResult"/> into text a commissioner can
    /// act on.
    ///
    /// An empty result is stated as an empty result, with the per-rule numbers
    /// alongside it, and the path of the editable settings file is given so the
    /// person holding the model can fix it themselves. A model whose element
    /// names match no rule must not look exactly like a model with no openings
    /// in it.
    ///
    /// Everything here is pure: it takes a result and returns a string, so its
    /// output is deterministic for a given result.
    /// </summary>
    public static class DetectionReportWriter
    {
        /// <summary>
        /// The sentence a commissioner sees first. A detection run produces no
        /// status other than reporting that elements were examined.
        /// </summary>
        public static string BuildHeadline(BwicDetectionResult result)
        {
            // Validated up front so a missing result fails at once instead of inside the string
            // building.
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            // A zero count gets its own wording so a model whose names match no rule is not
            // reported as a model with no openings.
            if (result.OpeningCount == 0)
            {
                // Present the zero as a zero, and immediately say what it means,
                // rather than as bare silence.
                return "No element matched the current detection rules."
                    + Environment.NewLine + Environment.NewLine
                    + "That usually means the rules do not match this model's family "
                    + "naming convention, rather than that the model has no openings. "
                    + "Expand below to see exactly what each rule looks for, then edit "
                    + "the settings file named at the end and scan again.";
            }

            // Only enabled rules that found something are considered; on a tie in counts the first
            // one in rule order wins, because OrderByDescending keeps ties in their original
            // order.
            var busiest = result.RuleSummaries
                .Where(r => r.Enabled && r.OpeningsFound > 0)
                .OrderByDescending(r => r.OpeningsFound)
                .FirstOrDefault();

            // With a non-zero total but no busiest rule (for example openings that came only from
            // manual inclusions), the headline still says nothing was written and omits the rule
            // credit.
            string basis = busiest == null
                ? "Nothing has been written to the model."
                : "Nothing has been written to the model. Most were found by the rule "
                  + string.Format("'{0}' ({1} of {2}).",
                        busiest.Id, busiest.OpeningsFound, result.OpeningCount);

            return basis + Environment.NewLine + Environment.NewLine
                + "Expand below to see, in plain language, what each rule looks for, "
                + "why the other elements were left out, and where to change it.";
        }

        /// <summary>
        /// The expander content. Plain text, fixed width, no markup, so it reads
        /// the same in a dialog, a screenshot and a pasted bug report.
        /// </summary>
        public static string BuildDetail(BwicDetectionResult result)
        {
            // Same null check as the headline, so either entry point can be called alone.
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            var sb = new StringBuilder();

            sb.AppendLine("SUMMARY");
            sb.AppendLine(string.Format("  Elements examined   {0}", result.CandidatesConsidered));
            sb.AppendLine(string.Format("  Openings detected   {0}", result.OpeningCount));
            // Seconds with two decimals, so 1.234 s prints as "1.23 s".
            sb.AppendLine(string.Format("  Elapsed             {0:0.00} s", result.Elapsed.TotalSeconds));
            sb.AppendLine();

            sb.AppendLine("HOW AN OPENING IS IDENTIFIED");
            sb.AppendLine("  An element is treated as a BWIC opening when it satisfies one of the");
            sb.AppendLine("  rules below. Rules are tried in the order shown and the first match");
            sb.AppendLine("  wins; that rule's name is then recorded against the opening. Within a");
            sb.AppendLine("  rule, EVERY line listed must be true. Text matching ignores case and");
            sb.AppendLine("  treats spaces, underscores, hyphens and dots as word separators.");
            sb.AppendLine();
            // Rules appear in the order they are supplied, which the text above claims is the
            // order they are tried.
            foreach (var rule in result.RuleSummaries)
            {
                sb.AppendLine(string.Format("  {0}. {1}  [{2}]", rule.Order, rule.Id, rule.Enabled ? "on" : "OFF"));
                foreach (var line in rule.Criteria)
                {
                    sb.AppendLine("       " + line);
                }
                // A switched-off rule shows no count, so a zero is never mistaken for a rule that
                // ran and found nothing.
                if (rule.Enabled)
                {
                    sb.AppendLine(string.Format("       -> found {0}", rule.OpeningsFound));
                }
                else
                {
                    sb.AppendLine("       -> switched off, not applied");
                }
                sb.AppendLine();
            }

            sb.AppendLine("CHECKED BEFORE ANY RULE");
            sb.AppendLine(string.Format("  Manually excluded elements are never openings ({0} configured).", result.ManualExclusions));
            sb.AppendLine(string.Format("  Manually included elements always are ({0} configured).", result.ManualInclusions));
            sb.AppendLine("  " + result.ExclusionSummary);
            sb.AppendLine();

            sb.AppendLine("WHY THE OTHER ELEMENTS WERE LEFT OUT");
            // An empty rejection map is read as every examined element having become an opening.
            if (result.RejectionsByReason.Count == 0)
            {
                sb.AppendLine("  (every element examined was an opening)");
            }
            else
            {
                // Largest rejection count first, so the most common reason leads; counts are
                // right-aligned in a field six characters wide.
                foreach (var kvp in result.RejectionsByReason.OrderByDescending(p => p.Value))
                {
                    sb.AppendLine(string.Format("  {0,6}  {1}", kvp.Value, DescribeRejection(kvp.Key)));
                }
            }
            sb.AppendLine();

            // Data-quality caveats live in their own section so they are not lost
            // among the counts.
            if (result.HasDataQualityWarnings)
            {
                sb.AppendLine("DATA QUALITY");
                // Each caveat line prints only when its count is above zero, although the section
                // heading depends only on HasDataQualityWarnings.
                if (result.MarkedByElementId > 0)
                {
                    sb.AppendLine(string.Format("  {0,6}  openings have no BWIC id parameter, so the Revit element", result.MarkedByElementId));
                    sb.AppendLine("          id is used instead. That id is not stable across every model");
                    sb.AppendLine("          operation, so populate a BWIC id before issuing a schedule.");
                }
                if (result.WithoutUsableDimensions > 0)
                {
                    sb.AppendLine(string.Format("  {0,6}  openings have no usable dimensions and cannot be assessed.", result.WithoutUsableDimensions));
                }
                if (result.DuplicateMarks.Count > 0)
                {
                    sb.AppendLine(string.Format("  {0,6}  identifiers are used by more than one opening.", result.DuplicateMarks.Count));
                }
                sb.AppendLine();
            }

            sb.AppendLine("TO CHANGE WHAT IS DETECTED");
            sb.AppendLine("  Edit this file and scan again:");
            // The settings path ends the report so the reader is told where to make a change after
            // seeing what went wrong.
            sb.AppendLine("  " + result.SettingsLocation);

            return sb.ToString();
        }

        /// <summary>
        /// Plain-language description of a rejection reason.
        /// </summary>
        internal static string DescribeRejection(string reasonCode)
        {
            // An unknown code is returned as it stands, so a new reason still shows up rather than
            // vanishing.
            switch (reasonCode)
            {
                case "no-rule-matched":
                    return "matched no enabled rule";
                case "exclude-pattern":
                    return "name matched an exclusion (superseded, do-not-use, legend)";
                case "manual-exclusion":
                    return "excluded by hand";
                default:
                    return reasonCode;
            }
        }
    }
}
