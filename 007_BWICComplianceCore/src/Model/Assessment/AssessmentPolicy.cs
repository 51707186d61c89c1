using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// What this project allows a matched system to be: whether only approved manufacturers count,
    /// and how weak the evidence behind a system may be. A policy withholds systems before they are
    /// matched; of how a system that takes part is judged it changes only which confidence the
    /// project accepts for a value read below the ruleset's.
    /// </summary>
    public sealed class AssessmentPolicy {
        /// <summary>
        /// No restriction: every manufacturer counts and any evidence basis is accepted. What an
        /// assessment runs under when the caller names no policy.
        /// </summary>
        public static AssessmentPolicy Unconstrained { get; } = new AssessmentPolicy(false, null, null);

        /// <param name="restrictToApprovedOnly">Whether only the approved manufacturers may be matched.</param>
        /// <param name="approvedManufacturerIds">The approved manufacturers' ids; null is read as none.</param>
        /// <param name="minimumEvidenceBasis">The weakest evidence basis accepted, or null for any.</param>
        /// <param name="acceptedConfidence">The lowest confidence accepted below the ruleset's, or null for none.</param>
        public AssessmentPolicy(
            bool restrictToApprovedOnly,
            IReadOnlyList<string>? approvedManufacturerIds,
            EvidenceBasis? minimumEvidenceBasis,
            ParseConfidence? acceptedConfidence = null) {
            RestrictToApprovedOnly = restrictToApprovedOnly;
            ApprovedManufacturerIds = approvedManufacturerIds ?? Array.Empty<string>();
            MinimumEvidenceBasis = minimumEvidenceBasis;
            AcceptedConfidence = acceptedConfidence;
        }

        /// <summary>
        /// Whether a system whose manufacturer is not on <see cref="ApprovedManufacturerIds"/> is
        /// withheld. With an empty list nothing is withheld.
        /// </summary>
        public bool RestrictToApprovedOnly { get; }

        /// <summary>The manufacturers this project approved, by id. Never null.</summary>
        public IReadOnlyList<string> ApprovedManufacturerIds { get; }

        /// <summary>
        /// The weakest evidence basis a system may rest on, or null when the project set none. A
        /// later member of <see cref="EvidenceBasis"/> is weaker evidence.
        /// </summary>
        public EvidenceBasis? MinimumEvidenceBasis { get; }

        /// <summary>
        /// The lowest confidence at which a value read below the ruleset's minimum still lets a
        /// match stand, or null when the project accepts only what the ruleset does.
        /// </summary>
        public ParseConfidence? AcceptedConfidence { get; }
    }
}
