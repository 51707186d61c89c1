using System;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// One reviewer's decision about a tested system, tied to the content it was made against.
    /// </summary>
    /// <remarks>
    /// <see cref="SnapshotHash"/> is <see cref="TestedSystemHash.Compute"/> of the record as the
    /// reviewer read it, so a later change to the record shows as content nobody signed off.
    /// </remarks>
    public sealed class VerificationRecord {
        /// <param name="id">The decision's id.</param>
        /// <param name="reviewerUserId">Who decided.</param>
        /// <param name="decision">What they decided.</param>
        /// <param name="decidedUtc">When they decided.</param>
        /// <param name="snapshotHash">The content hash of the record they decided on.</param>
        /// <param name="comments">What they wrote with the decision.</param>
        public VerificationRecord(
            string id, string reviewerUserId, VerificationDecision decision, DateTimeOffset decidedUtc,
            string snapshotHash, string comments) {
            Id = id;
            ReviewerUserId = reviewerUserId;
            Decision = decision;
            DecidedUtc = decidedUtc;
            SnapshotHash = snapshotHash;
            Comments = comments;
        }

        /// <summary>The decision's id.</summary>
        public string Id { get; }

        /// <summary>Who decided.</summary>
        public string ReviewerUserId { get; }

        /// <summary>What they decided.</summary>
        public VerificationDecision Decision { get; }

        /// <summary>When they decided.</summary>
        public DateTimeOffset DecidedUtc { get; }

        /// <summary>The content hash of the record they decided on.</summary>
        public string SnapshotHash { get; }

        /// <summary>What they wrote with the decision, or null.</summary>
        public string Comments { get; }
    }
}
