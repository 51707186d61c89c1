using System.Collections.Generic;

namespace BWICCompliance.Export
{
    /// <summary>
    /// One row of the RESPONSIBILITY attachment: an opening reported back to its
    /// package, together with the MEP model that owns the question.
    ///
    /// It is flat and rendered unchanged by the export, with the same columns in
    /// every place it appears.
    /// </summary>
    public sealed class ResponsibilityRow
    {
        /// <summary>
        /// Every null becomes an empty string, so Cells never yields a null and the writer needs no
        /// special case.
        /// </summary>
        public ResponsibilityRow(
            string openingId,
            string status,
            string reason,
            string reasonCode,
            string mepCategory,
            string elementIds,
            string sourceModel,
            string responsibility)
        {
            OpeningId = openingId ?? string.Empty;
            Status = status ?? string.Empty;
            Reason = reason ?? string.Empty;
            ReasonCode = reasonCode ?? string.Empty;
            MepCategory = mepCategory ?? string.Empty;
            ElementIds = elementIds ?? string.Empty;
            SourceModel = sourceModel ?? string.Empty;
            Responsibility = responsibility ?? string.Empty;
        }

        public string OpeningId { get; }

        public string Status { get; }

        public string Reason { get; }

        /// <summary>The machine-readable reason.</summary>
        public string ReasonCode { get; }

        /// <summary>The category of the MEP services this row refers to.</summary>
        public string MepCategory { get; }

        /// <summary>
        /// The element ids resolved in that category and that model. Several are
        /// comma-separated in one cell rather than one per row: an id means nothing
        /// without its model, so splitting ids apart from their model would break the
        /// very join this attachment exists for.
        /// </summary>
        public string ElementIds { get; }

        /// <summary>The label of the model the ids are resolved in.</summary>
        public string SourceModel { get; }

        /// <summary>Who is being asked to decide.</summary>
        public string Responsibility { get; }

        /// <summary>The columns as the exports use them.</summary>
        public IReadOnlyList<string> Cells() => new[]
        {
            OpeningId,
            Status,
            Reason,
            ReasonCode,
            MepCategory,
            ElementIds,
            SourceModel,
            Responsibility,
        };

        /// <summary>The columns, in order, with a stable heading per column.</summary>
        public static IReadOnlyList<string> Headings { get; } = new[]
        {
            "BWIC ID",
            "Status",
            "Reason",
            "Reason code",
            "MEP category",
            "MEP element ids",
            "MEP source model",
            "Responsibility",
        };
    }
}
