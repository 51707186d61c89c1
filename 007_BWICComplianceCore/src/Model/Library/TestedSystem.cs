using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// One tested detail: a manufacturer's documented firestopping arrangement, with the hosts,
    /// services and opening it was tested in, the conditions it is installed under, the documents
    /// that are its evidence, and where it stands in review.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A record is immutable: a change of state or content is a new object, and whether the content
    /// is still what a reviewer approved is decided by <see cref="TestedSystemHash"/>.
    /// </para>
    /// <para>
    /// Only a verified, approved, non-demo record is offered to automatic matching; every other record
    /// says why through <see cref="DescribeUnavailability"/>.
    /// </para>
    /// </remarks>
    public sealed class TestedSystem {
        /// <param name="id">The record's id, unique within the library.</param>
        /// <param name="manufacturerId">The id of the manufacturer whose system this is.</param>
        /// <param name="title">The title a person reads.</param>
        /// <param name="evidenceBasis">How the evidence behind it was produced.</param>
        /// <param name="lifecycleState">Where it stands in review.</param>
        /// <param name="version">Its revision number, from 1.</param>
        /// <param name="systemReference">The reference of the document it records, such as a report number.</param>
        /// <param name="classification">The classification the document states for it.</param>
        /// <param name="dataProvenance">How its values arrived.</param>
        /// <param name="verifiedBy">Who verified it, as shown to a reader, or null.</param>
        /// <param name="productIds">The ids of the products it is built from.</param>
        /// <param name="hostSpecs">The host constructions it was tested in.</param>
        /// <param name="serviceSpecs">The services it was tested with.</param>
        /// <param name="openingSpec">The opening it was tested in; null is read as <see cref="OpeningSpec.Unstated"/>.</param>
        /// <param name="installationRequirements">The conditions it is installed under.</param>
        /// <param name="evidence">The documents it cites.</param>
        /// <param name="verification">The latest review decision, or null when none has been made.</param>
        /// <param name="scope">The library it belongs to.</param>
        /// <param name="validFrom">When it starts to apply, or null.</param>
        /// <param name="validTo">When it stops applying, or null.</param>
        /// <param name="isMasterLock">True when it is locked to the library that ships it and is never changed in place.</param>
        /// <param name="notes">Anything else the record says.</param>
        /// <param name="supersedesId">The id of the record this one is a revision of, or null.</param>
        public TestedSystem(
            string id, string manufacturerId, string title,
            EvidenceBasis evidenceBasis, LifecycleState lifecycleState, int version,
            string systemReference, string classification, DataProvenance dataProvenance, string verifiedBy,
            IReadOnlyList<string> productIds, IReadOnlyList<HostSpec> hostSpecs,
            IReadOnlyList<ServiceSpec> serviceSpecs, OpeningSpec openingSpec,
            IReadOnlyList<InstallationRequirement> installationRequirements,
            IReadOnlyList<EvidenceDocument> evidence, VerificationRecord verification, LibraryScope scope,
            DateTimeOffset? validFrom, DateTimeOffset? validTo, bool isMasterLock, string notes,
            string supersedesId = null) {
            Id = id;
            ManufacturerId = manufacturerId;
            Title = title;
            EvidenceBasis = evidenceBasis;
            LifecycleState = lifecycleState;
            Revision = version;
            SystemReference = systemReference;
            Classification = classification;
            DataProvenance = dataProvenance;
            VerifiedBy = verifiedBy;
            // Every list is copied, so a caller that keeps building its own list cannot change the
            // record, or its content hash, afterwards. A null list is read as empty.
            ProductIds = Copy(productIds);
            HostSpecs = Copy(hostSpecs);
            ServiceSpecs = Copy(serviceSpecs);
            OpeningSpec = openingSpec ?? OpeningSpec.Unstated;
            InstallationRequirements = Copy(installationRequirements);
            Evidence = Copy(evidence);
            Verification = verification;
            Scope = scope;
            ValidFrom = validFrom;
            ValidTo = validTo;
            IsMasterLock = isMasterLock;
            Notes = notes;
            SupersedesId = supersedesId;
        }

        /// <summary>The record's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>The id of the manufacturer whose system this is.</summary>
        public string ManufacturerId { get; }

        /// <summary>The title a person reads.</summary>
        public string Title { get; }

        /// <summary>How the evidence behind it was produced; a lower value is stronger evidence.</summary>
        public EvidenceBasis EvidenceBasis { get; }

        /// <summary>Where it stands in review.</summary>
        public LifecycleState LifecycleState { get; }

        /// <summary>Its revision number, from 1.</summary>
        public int Revision { get; }

        /// <summary>The reference of the document it records, or null.</summary>
        public string SystemReference { get; }

        /// <summary>The classification the document states for it, or null.</summary>
        public string Classification { get; }

        /// <summary>How its values arrived.</summary>
        public DataProvenance DataProvenance { get; }

        /// <summary>Who verified it, as shown to a reader, or null.</summary>
        public string VerifiedBy { get; }

        /// <summary>The ids of the products it is built from.</summary>
        public IReadOnlyList<string> ProductIds { get; }

        /// <summary>The host constructions it was tested in.</summary>
        public IReadOnlyList<HostSpec> HostSpecs { get; }

        /// <summary>The services it was tested with.</summary>
        public IReadOnlyList<ServiceSpec> ServiceSpecs { get; }

        /// <summary>The opening it was tested in; never null.</summary>
        public OpeningSpec OpeningSpec { get; }

        /// <summary>The conditions it is installed under.</summary>
        public IReadOnlyList<InstallationRequirement> InstallationRequirements { get; }

        /// <summary>The documents it cites.</summary>
        public IReadOnlyList<EvidenceDocument> Evidence { get; }

        /// <summary>The latest review decision, or null when none has been made.</summary>
        public VerificationRecord Verification { get; }

        /// <summary>The library it belongs to.</summary>
        public LibraryScope Scope { get; }

        /// <summary>When it starts to apply, or null.</summary>
        public DateTimeOffset? ValidFrom { get; }

        /// <summary>When it stops applying, or null.</summary>
        public DateTimeOffset? ValidTo { get; }

        /// <summary>True when it is locked to the library that ships it and is never changed in place.</summary>
        public bool IsMasterLock { get; }

        /// <summary>Anything else the record says, or null.</summary>
        public string Notes { get; }

        /// <summary>The id of the record this one is a revision of, or null.</summary>
        public string SupersedesId { get; }

        /// <summary>True for a shipped demo record, whose title carries the demo label.</summary>
        public bool IsDemoData => DemoMark.IsOn(Title);

        /// <summary>Whether the matcher may select this record on its own.</summary>
        public bool IsAvailableForAutomaticMatching => DescribeUnavailability() == null;

        /// <summary>
        /// Why the matcher may not select this record, in words a user reads, or null when it may.
        /// </summary>
        /// <remarks>
        /// The first reason found is given: demo data, then a state other than verified, then
        /// unverified extracted data, then content that is not what was approved, then evidence that
        /// is only a judgement.
        /// </remarks>
        public string DescribeUnavailability() {
            if (IsDemoData)
                return "DEMO DATA — NOT FOR CONSTRUCTION. A demo record asserts no technical values and is never matched.";

            if (!TestedSystemLifecycle.IsMatchable(LifecycleState))
                return "Only a verified record is matched, and this one is " + StateInWords(LifecycleState) + ".";

            if (DataProvenance == DataProvenance.AiExtractedUnverified)
                return "AI EXTRACTED — REQUIRES HUMAN VERIFICATION. Its values were read out of a document by software "
                    + "and nobody has confirmed them.";

            // Checked last among the states, because it hashes the whole record.
            if (!TestedSystemHash.MatchesApproval(this))
                return "Its content is not what was approved: what the reviewer signed off is not what the record now says.";

            if (EvidenceBasis == EvidenceBasis.EngineeringJudgement)
                return "An engineering judgement is a professional opinion about a case nobody tested. It is never "
                    + "selected automatically.";

            return null;
        }

        private static string StateInWords(LifecycleState state) {
            switch (state) {
                case LifecycleState.Draft: return "a draft";
                case LifecycleState.PendingReview: return "awaiting review";
                case LifecycleState.Rejected: return "rejected";
                case LifecycleState.Archived: return "archived";
                default: return state.ToString();
            }
        }

        private static IReadOnlyList<T> Copy<T>(IReadOnlyList<T> items) =>
            items == null ? (IReadOnlyList<T>)Array.Empty<T>() : new List<T>(items).AsReadOnly();
    }
}
