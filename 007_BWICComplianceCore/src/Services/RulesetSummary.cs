/*
 * Builds the report sections that describe a ruleset in plain words, reading everything off the
 * Ruleset object, so the text follows its own criteria, required data and settings. Describe is
 * the only public entry. It calls Identity, Criteria, Required and Strictness to write each
 * section's body, and these use the small switch helpers Comparison, Missing, Confidence and
 * Applies to turn enum values and conditions into phrases. No state is shared: each call builds a
 * new list and new StringBuilders. Sections come out in a fixed order, and the required-data
 * section is left out when the ruleset lists none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Reporting;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What a ruleset compares, in words: read off the ruleset object the engine runs, so the
    /// concepts listed and the version printed cannot drift from what is compared.
    /// </summary>
    public static class RulesetSummary
    {
        /// <summary>
        /// The ruleset as report sections: which ruleset it is, what it compares, what a model has
        /// to state, and how strictly it judges.
        /// </summary>
        /// <param name="ruleset">The ruleset the engine runs.</param>
        /// <param name="hash">The hash of that same ruleset, or null when it is not known.</param>
        public static IReadOnlyList<ReportSection> Describe(Ruleset ruleset, string hash)
        {
            // Only the ruleset is checked here; a null or blank hash is allowed and is worded in
            // Identity.
            if (ruleset == null)
            {
                throw new ArgumentNullException(nameof(ruleset));
            }

            // These first two sections are always present; the counts passed with them come from
            // the same lists the bodies are built from, so a heading's figure matches its bullets.
            var sections = new List<ReportSection>
            {
                new ReportSection("Ruleset", Identity(ruleset, hash), ruleset.Reference, ReportSeverity.Neutral, true),
                new ReportSection("What is compared", Criteria(ruleset), Count(ruleset.Criteria.Count)),
            };

            // A ruleset that requires nothing beyond its criteria has no section for it, rather than
            // a heading over nothing.
            if (ruleset.RequiredData.Count > 0)
            {
                sections.Add(new ReportSection("What the model has to state", Required(ruleset), Count(ruleset.RequiredData.Count)));
            }

            // A ruleset with no settings is described with RulesetSettings.Default, so this
            // section is written every time.
            sections.Add(new ReportSection("How strictly it judges", Strictness(ruleset.Settings ?? RulesetSettings.Default)));
            return sections;
        }

        private static string Identity(Ruleset ruleset, string hash)
        {
            var text = new StringBuilder();
            // The title takes its own line, and the id and version follow on the next, e.g.
            // "Ruleset R1, version 2." with any extends sentence joined to that same line.
            text.Append(ruleset.Title).Append('\n');
            text.Append("Ruleset ").Append(ruleset.RulesetId).Append(", version ").Append(ruleset.Version).Append('.');
            if (!string.IsNullOrWhiteSpace(ruleset.ExtendsId))
            {
                text.Append(" It extends ").Append(ruleset.ExtendsId).Append(" version ").Append(ruleset.ExtendsVersion).Append('.');
            }

            text.Append('\n');
            // A blank hash gives the fallback sentence; otherwise the hash is trimmed before it is
            // printed.
            text.Append(string.IsNullOrWhiteSpace(hash)
                ? "The content hash could not be worked out."
                : "Content hash " + hash.Trim() + ". Every assessment records it, so a result can be traced to exactly this ruleset.");

            if (!string.IsNullOrWhiteSpace(ruleset.Description))
            {
                // The blank line between them sets the description apart as its own paragraph
                // after the hash sentence.
                text.Append("\n\n").Append(ruleset.Description.Trim());
            }

            return text.ToString();
        }

        private static string Criteria(Ruleset ruleset)
        {
            var text = new StringBuilder();
            foreach (Criterion criterion in ruleset.Criteria)
            {
                // The newline goes before every bullet but the first, so the text neither starts
                // nor ends with one; an empty criteria list gives an empty string.
                if (text.Length > 0)
                {
                    text.Append('\n');
                }

                // For example, a Minimum criterion labelled Width reads "• Width: the model's
                // <ModelPath> must reach at least the documented <SystemPath>".
                text.Append("• ").Append(criterion.Label).Append(": the model's ").Append(criterion.ModelPath)
                    .Append(' ').Append(Comparison(criterion.Operator)).Append(" the documented ").Append(criterion.SystemPath);
                if (!string.IsNullOrWhiteSpace(criterion.Unit))
                {
                    text.Append(", in ").Append(criterion.Unit.Trim());
                }

                text.Append(". Where the model does not state it: ").Append(Missing(criterion.OnMissing)).Append('.');
                // OnMissing is always worded, but the record-side sentence is added only when
                // OnSystemMissing has a value.
                if (criterion.OnSystemMissing.HasValue)
                {
                    text.Append(" Where the record does not state it: ").Append(Missing(criterion.OnSystemMissing.Value)).Append('.');
                }

                if (criterion.AppliesWhen != null)
                {
                    text.Append(' ').Append(Applies(criterion.AppliesWhen));
                }
            }

            return text.ToString();
        }

        private static string Required(Ruleset ruleset)
        {
            var text = new StringBuilder();
            foreach (RequiredDatum datum in ruleset.RequiredData)
            {
                if (text.Length > 0)
                {
                    text.Append('\n');
                }

                // Built with the same bullet and newline scheme as Criteria, one line per required
                // datum.
                text.Append("• ").Append(datum.Field).Append(": where it is missing, ").Append(Missing(datum.OnMissing)).Append('.');
                if (datum.AppliesWhen != null)
                {
                    text.Append(' ').Append(Applies(datum.AppliesWhen));
                }
            }

            return text.ToString();
        }

        private static string Strictness(RulesetSettings settings)
        {
            var text = new StringBuilder();
            text.Append("• A length may pass a documented limit by up to ")
                .Append(settings.LengthToleranceMillimetres.ToString("0.###", CultureInfo.InvariantCulture))
                .Append(" mm and still meet it.\n");
            text.Append("• A match stands without a person only where every value it rests on was read with ")
                .Append(Confidence(settings.MinimumConfidenceForAutomaticMatch))
                .Append(" confidence or better; anything less is sent for review.\n");
            text.Append("• A documented limit left open in one direction ")
                .Append(settings.UnboundedDirectionPolicy == UnboundedDirectionPolicy.NoConstraint
                    ? "sets no limit in that direction."
                    : "is sent for review rather than read as no limit.")
                .Append('\n');
            text.Append("• An opening carrying several services ")
                .Append(settings.MultiServiceOpeningPolicy == MultiServicePolicy.HumanReviewAlways
                    ? "is always sent for review."
                    : "is assessed service by service, and the mix is reported.")
                .Append('\n');
            text.Append("• Geometry that could not be proven from the model ")
                .Append(settings.UnprovenGeometryPolicy == UnprovenGeometryPolicy.ReviewRequired
                    ? "is sent for review."
                    : "is judged as " + settings.UnprovenGeometryPolicy + ".");
            // The last bullet has no trailing newline, so the section does not end on an empty
            // line.
            return text.ToString();
        }

        private static string Applies(AppliesWhen when)
        {
            string text = "Only where " + when.ModelPath + " is " + when.ExpectedValue;
            // Because is trimmed and its trailing full stops removed before one is added, so a
            // reason of "x." still ends in a single full stop: "Only where a is b, because x."
            return string.IsNullOrWhiteSpace(when.Because)
                ? text + "."
                : text + ", because " + when.Because.Trim().TrimEnd('.') + ".";
        }

        private static string Comparison(CriterionOperator op)
        {
            switch (op)
            {
                case CriterionOperator.Minimum: return "must reach at least";
                case CriterionOperator.Maximum: return "must not exceed";
                case CriterionOperator.Range: return "must fall within";
                case CriterionOperator.Exact: return "must be the same as";
                case CriterionOperator.Enumeration: return "must be one of";
                case CriterionOperator.Taxonomy: return "must be one of, or a kind of,";
                case CriterionOperator.EnumerationOrdered: return "must be at least as strong as";
                case CriterionOperator.Boolean: return "must agree with";
                case CriterionOperator.Dependency: return "must satisfy what is required by";
                case CriterionOperator.FireRatingSatisfies: return "must meet";
                // An operator with no phrase here is still shown, by its enum name in brackets,
                // rather than left out.
                default: return "is compared (" + op + ") with";
            }
        }

        private static string Missing(MissingBehaviour behaviour)
        {
            switch (behaviour)
            {
                case MissingBehaviour.ReviewRequired: return "review required";
                case MissingBehaviour.InsufficientData: return "insufficient data";
                case MissingBehaviour.Fail: return "the check fails";
                case MissingBehaviour.Skip: return "the check is skipped";
                case MissingBehaviour.NotApplicable: return "the check does not apply";
                // A behaviour without a phrase is shown by its enum name.
                default: return behaviour.ToString();
            }
        }

        private static string Confidence(ParseConfidence confidence)
        {
            switch (confidence)
            {
                case ParseConfidence.Exact: return "exact";
                case ParseConfidence.UserStated: return "stated-by-a-person";
                case ParseConfidence.Verified: return "verified";
                case ParseConfidence.Normalized: return "normalised";
                // An unlisted confidence level is shown by its enum name, lower-cased with
                // invariant rules so the machine's locale does not change it.
                default: return confidence.ToString().ToLowerInvariant();
            }
        }

        private static string Count(int count)
        {
            // Invariant culture keeps the count the same on any machine.
            return count.ToString(CultureInfo.InvariantCulture);
        }
    }
}
