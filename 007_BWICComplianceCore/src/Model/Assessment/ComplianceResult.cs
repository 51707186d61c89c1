using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// What the check concluded for one opening: the status, why, and the checks that decided it.
    /// Immutable; a result shared by identical openings is retargeted and stamped by copying.
    /// </summary>
    public sealed class ComplianceResult {
        /// <param name="openingId">The opening's element unique id; null is read as empty.</param>
        /// <param name="status">What the check concluded.</param>
        /// <param name="reason">Why, in words; null is read as empty.</param>
        /// <param name="reasonCode">Why, as a code for scheduling and filtering, or null.</param>
        /// <param name="checks">The checks that decided it; null is read as none.</param>
        /// <param name="versions">What made the assessment, or null before it is stamped.</param>
        public ComplianceResult(
            string? openingId,
            ComplianceStatus status,
            string? reason,
            string? reasonCode,
            IReadOnlyList<CheckOutcome>? checks = null,
            VersionStamp? versions = null) {
            OpeningId = openingId ?? string.Empty;
            Status = status;
            Reason = reason ?? string.Empty;
            ReasonCode = reasonCode;
            Checks = checks ?? Array.Empty<CheckOutcome>();
            Versions = versions;
        }

        /// <summary>The opening's element unique id.</summary>
        public string OpeningId { get; }

        /// <summary>What the check concluded.</summary>
        public ComplianceStatus Status { get; }

        /// <summary>The status in the words the user sees.</summary>
        public string StatusText => TextOf(Status);

        /// <summary>Why the opening reached its status.</summary>
        public string Reason { get; }

        /// <summary>Why, as a code, or null.</summary>
        public string? ReasonCode { get; }

        /// <summary>The checks that decided the status. Never null.</summary>
        public IReadOnlyList<CheckOutcome> Checks { get; }

        /// <summary>What made the assessment, or null when it was not stamped.</summary>
        public VersionStamp? Versions { get; }

        /// <summary>The same result stamped with <paramref name="versions"/>.</summary>
        public ComplianceResult WithVersions(VersionStamp versions) {
            if (versions == null) throw new ArgumentNullException(nameof(versions));
            return new ComplianceResult(OpeningId, Status, Reason, ReasonCode, Checks, versions);
        }

        /// <summary>The same result, said of another opening.</summary>
        public ComplianceResult ForOpening(string? openingId) {
            return new ComplianceResult(openingId, Status, Reason, ReasonCode, Checks, Versions);
        }

        /// <summary>
        /// A status in the words the user sees. None of them says "compliant": the check reports
        /// how an opening stands against the tested systems, which is not a statement of legal
        /// compliance.
        /// </summary>
        private static string TextOf(ComplianceStatus status) {
            switch (status) {
                case ComplianceStatus.Compliant: return "Matches Tested System";
                case ComplianceStatus.NonCompliant: return "Outside Tested Scope";
                case ComplianceStatus.ReviewRequired: return "Review Required";
                case ComplianceStatus.NoTestedSystemFound: return "No Tested System Found";
                case ComplianceStatus.InsufficientData: return "Insufficient Data";
                // A status added later is named as it is declared rather than given no words.
                default: return status.ToString();
            }
        }
    }
}
