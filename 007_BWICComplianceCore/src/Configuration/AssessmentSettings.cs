using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// What this project accepts when its openings are assessed: which manufacturers count, how
    /// weak the evidence behind a system may be, and whether values read at a lower confidence
    /// than the ruleset asks for are accepted. Stored as the project's assessment-settings.json.
    /// </summary>
    public sealed class AssessmentSettings {
        /// <summary>
        /// The ruleset decides: no interpreted value is accepted below its threshold, every
        /// manufacturer counts and any evidence basis is accepted. A property missing from a saved
        /// file takes the same value.
        /// </summary>
        public static AssessmentSettings CreateDefault() => new AssessmentSettings();

        /// <summary>
        /// Whether a value read at <see cref="AcceptedConfidence"/> is accepted where the ruleset
        /// asks for more. Off unless the project decides otherwise.
        /// </summary>
        public bool AcceptLowerConfidence { get; set; }

        /// <summary>The lowest confidence accepted while <see cref="AcceptLowerConfidence"/> is on.</summary>
        public ParseConfidence AcceptedConfidence { get; set; } = ParseConfidence.High;

        /// <summary>Whether only the manufacturers on <see cref="ApprovedManufacturerIds"/> may be matched.</summary>
        public bool RestrictToApprovedOnly { get; set; }

        /// <summary>The manufacturers this project approved, by id.</summary>
        public List<string> ApprovedManufacturerIds { get; set; } = new List<string>();

        /// <summary>The weakest evidence basis a matched system may rest on, or null for any.</summary>
        public EvidenceBasis? MinimumEvidenceBasis { get; set; }

        /// <summary>
        /// The policy an assessment runs under once this project's settings are laid over
        /// <paramref name="basis"/> (no restriction when null): the project's approved list
        /// stands where it restricts, the stricter evidence minimum of the two applies, and the
        /// project's accepted confidence stands while <see cref="AcceptLowerConfidence"/> is on.
        /// </summary>
        public AssessmentPolicy ApplyTo(AssessmentPolicy basis) {
            basis = basis ?? AssessmentPolicy.Unconstrained;

            List<string> approved = Approved();
            bool restrict = basis.RestrictToApprovedOnly;
            IReadOnlyList<string> ids = basis.ApprovedManufacturerIds;
            if (RestrictToApprovedOnly && approved.Count > 0) {
                restrict = true;
                ids = approved;
            }

            // A later member of EvidenceBasis is weaker evidence, so the stricter minimum is the earlier one.
            EvidenceBasis? minimum = basis.MinimumEvidenceBasis;
            if (MinimumEvidenceBasis.HasValue
                && (!minimum.HasValue || (int)MinimumEvidenceBasis.Value < (int)minimum.Value)) {
                minimum = MinimumEvidenceBasis;
            }

            return new AssessmentPolicy(restrict, ids, minimum,
                AcceptLowerConfidence ? AcceptedConfidence : basis.AcceptedConfidence);
        }

        /// <summary>What these settings accept, in a sentence or two.</summary>
        public string Describe() {
            var text = new System.Text.StringBuilder();
            text.Append(AcceptLowerConfidence
                ? "Values read at " + AcceptedConfidence + " confidence or better are accepted where the ruleset asks for more."
                : "Values are accepted only at the confidence the ruleset asks for.");

            List<string> approved = Approved();
            if (RestrictToApprovedOnly && approved.Count > 0) {
                text.Append(" Only ")
                    .Append(approved.Count.ToString(CultureInfo.InvariantCulture))
                    .Append(approved.Count == 1 ? " approved manufacturer counts." : " approved manufacturers count.");
            } else {
                text.Append(" Every manufacturer counts.");
            }

            text.Append(MinimumEvidenceBasis.HasValue
                ? " A system must rest on evidence no weaker than " + MinimumEvidenceBasis.Value + "."
                : " Any evidence basis is accepted.");
            return text.ToString();
        }

        /// <summary>
        /// What makes these settings unusable, in words; empty when they can be used.
        /// </summary>
        public IReadOnlyList<string> Validate() {
            var problems = new List<string>();

            // Only a confidence a value can actually be read at may be accepted: accepting a
            // failed reading would accept values that were never read.
            if (!Enum.IsDefined(typeof(ParseConfidence), AcceptedConfidence)) {
                problems.Add("The accepted confidence is not one this version knows.");
            } else if (AcceptLowerConfidence
                && AcceptedConfidence != ParseConfidence.High
                && AcceptedConfidence != ParseConfidence.Medium
                && AcceptedConfidence != ParseConfidence.Low) {
                problems.Add("Values read at " + AcceptedConfidence + " confidence cannot be accepted; choose High, Medium or Low.");
            }

            if (ApprovedManufacturerIds == null) {
                problems.Add("The approved manufacturers are missing; write an empty list for none.");
            } else if (ApprovedManufacturerIds.Exists(string.IsNullOrWhiteSpace)) {
                problems.Add("An approved manufacturer id is blank.");
            }

            if (MinimumEvidenceBasis.HasValue && !Enum.IsDefined(typeof(EvidenceBasis), MinimumEvidenceBasis.Value)) {
                problems.Add("The minimum evidence basis is not one this version knows.");
            }
            return problems;
        }

        /// <summary>The approved ids that name something, trimmed.</summary>
        private List<string> Approved() {
            var approved = new List<string>();
            if (ApprovedManufacturerIds == null) {
                return approved;
            }
            foreach (string id in ApprovedManufacturerIds) {
                if (!string.IsNullOrWhiteSpace(id)) {
                    approved.Add(id.Trim());
                }
            }
            return approved;
        }
    }
}
