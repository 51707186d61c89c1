using System;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// One document a tested system cites: a test report, a classification, a certificate and so on,
    /// with what a reviewer needs to find it and the place in it that carries the evidence.
    /// </summary>
    /// <remarks>
    /// A document stands alone and may back several systems, so it carries its own id.
    /// </remarks>
    public sealed class EvidenceDocument {
        /// <param name="id">The document's id, unique within the library.</param>
        /// <param name="documentName">The document's title.</param>
        /// <param name="documentType">What kind of document it is.</param>
        /// <param name="documentReference">The reference number the issuer gave it.</param>
        /// <param name="revision">The revision of the document cited.</param>
        /// <param name="issueDate">When it was issued.</param>
        /// <param name="issuingBody">Who issued it.</param>
        /// <param name="sourceUrl">Where it can be read.</param>
        /// <param name="checksum">A hash of the file, for telling whether a copy is the one cited.</param>
        /// <param name="pageNumber">The page the evidence is on.</param>
        /// <param name="drawingReference">The drawing the evidence is on.</param>
        /// <param name="localFilePath">Where a copy of the file is kept on this machine.</param>
        /// <param name="notes">Anything else about the document.</param>
        /// <param name="isDemoData">True for the placeholder document a demo record cites.</param>
        public EvidenceDocument(
            string id, string documentName, EvidenceDocumentType documentType, string documentReference,
            string revision, DateTimeOffset? issueDate, string issuingBody, string sourceUrl,
            string checksum, int? pageNumber, string drawingReference, string localFilePath,
            string notes, bool isDemoData) {
            Id = id;
            DocumentName = documentName;
            DocumentType = documentType;
            DocumentReference = documentReference;
            Revision = revision;
            IssueDate = issueDate;
            IssuingBody = issuingBody;
            SourceUrl = sourceUrl;
            Checksum = checksum;
            PageNumber = pageNumber;
            DrawingReference = drawingReference;
            LocalFilePath = localFilePath;
            Notes = notes;
            IsDemoData = isDemoData;
        }

        /// <summary>The document's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>The document's title.</summary>
        public string DocumentName { get; }

        /// <summary>What kind of document it is.</summary>
        public EvidenceDocumentType DocumentType { get; }

        /// <summary>The reference number the issuer gave it, or null.</summary>
        public string DocumentReference { get; }

        /// <summary>The revision of the document cited, or null.</summary>
        public string Revision { get; }

        /// <summary>When it was issued, or null.</summary>
        public DateTimeOffset? IssueDate { get; }

        /// <summary>Who issued it, or null.</summary>
        public string IssuingBody { get; }

        /// <summary>Where it can be read, or null.</summary>
        public string SourceUrl { get; }

        /// <summary>A hash of the file, or null.</summary>
        public string Checksum { get; }

        /// <summary>The page the evidence is on, or null.</summary>
        public int? PageNumber { get; }

        /// <summary>The drawing the evidence is on, or null.</summary>
        public string DrawingReference { get; }

        /// <summary>Where a copy of the file is kept on this machine, or null.</summary>
        public string LocalFilePath { get; }

        /// <summary>Anything else about the document, or null.</summary>
        public string Notes { get; }

        /// <summary>True for the placeholder document a demo record cites.</summary>
        public bool IsDemoData { get; }
    }
}
