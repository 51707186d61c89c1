using System.Collections.Generic;

namespace BWICCompliance.Export
{
    /// <summary>
    /// One row of the EVIDENCE appendix: one document cited by a tested system the schedule
    /// reports a match against, with what a reviewer needs to find it and the openings that rest
    /// on it.
    ///
    /// It is flat and rendered unchanged by the export, with the same columns in every place it
    /// appears.
    /// </summary>
    public sealed class EvidenceRow
    {
        /// <summary>
        /// Every null becomes an empty string, so Cells never yields a null and the writer needs no
        /// special case.
        /// </summary>
        public EvidenceRow(
            string systemReference,
            string systemTitle,
            string manufacturer,
            string evidenceBasis,
            string documentType,
            string document,
            string documentReference,
            string revision,
            string issuedBy,
            string issueDate,
            string page,
            string drawing,
            string source,
            string citedFor)
        {
            SystemReference = systemReference ?? string.Empty;
            SystemTitle = systemTitle ?? string.Empty;
            Manufacturer = manufacturer ?? string.Empty;
            EvidenceBasis = evidenceBasis ?? string.Empty;
            DocumentType = documentType ?? string.Empty;
            Document = document ?? string.Empty;
            DocumentReference = documentReference ?? string.Empty;
            Revision = revision ?? string.Empty;
            IssuedBy = issuedBy ?? string.Empty;
            IssueDate = issueDate ?? string.Empty;
            Page = page ?? string.Empty;
            Drawing = drawing ?? string.Empty;
            Source = source ?? string.Empty;
            CitedFor = citedFor ?? string.Empty;
        }

        /// <summary>The reference of the tested system that cites the document.</summary>
        public string SystemReference { get; }

        public string SystemTitle { get; }

        public string Manufacturer { get; }

        /// <summary>Whether the system rests on a test, an assessment or a judgement.</summary>
        public string EvidenceBasis { get; }

        public string DocumentType { get; }

        /// <summary>The document's title.</summary>
        public string Document { get; }

        /// <summary>The reference number the issuer gave it.</summary>
        public string DocumentReference { get; }

        public string Revision { get; }

        public string IssuedBy { get; }

        /// <summary>The issue date as yyyy-MM-dd, or empty.</summary>
        public string IssueDate { get; }

        public string Page { get; }

        public string Drawing { get; }

        /// <summary>Where the document can be read.</summary>
        public string Source { get; }

        /// <summary>The BWIC IDs of the openings reported against the system.</summary>
        public string CitedFor { get; }

        /// <summary>The columns as the exports use them.</summary>
        public IReadOnlyList<string> Cells() => new[]
        {
            SystemReference,
            SystemTitle,
            Manufacturer,
            EvidenceBasis,
            DocumentType,
            Document,
            DocumentReference,
            Revision,
            IssuedBy,
            IssueDate,
            Page,
            Drawing,
            Source,
            CitedFor,
        };

        /// <summary>The columns, in order, with a stable heading per column.</summary>
        public static IReadOnlyList<string> Headings { get; } = new[]
        {
            "System reference",
            "Tested system",
            "Manufacturer",
            "Evidence basis",
            "Document type",
            "Document",
            "Document reference",
            "Revision",
            "Issued by",
            "Issue date",
            "Page",
            "Drawing",
            "Source",
            "Cited for (BWIC IDs)",
        };
    }
}
