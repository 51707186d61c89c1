using System.Collections.Generic;

namespace BWICCompliance.Export
{
    /// <summary>
    /// One row of the PENETRATIONS TESTED section: one element tested against one opening,
    /// including those the geometry ruled out, with whether it reached the opening's service
    /// count.
    ///
    /// It is flat and rendered unchanged by the export, with the same columns in every place it
    /// appears.
    /// </summary>
    public sealed class PenetrationRow
    {
        /// <summary>
        /// Every null becomes an empty string, so Cells never yields a null and the writer needs no
        /// special case.
        /// </summary>
        public PenetrationRow(
            string openingMark,
            string elementId,
            string sourceModel,
            string mepCategory,
            string service,
            string systemName,
            string geometry,
            string passesFullyThrough,
            string withinOpening,
            string clearanceToEdge,
            string counted,
            string note)
        {
            OpeningMark = openingMark ?? string.Empty;
            ElementId = elementId ?? string.Empty;
            SourceModel = sourceModel ?? string.Empty;
            MepCategory = mepCategory ?? string.Empty;
            Service = service ?? string.Empty;
            SystemName = systemName ?? string.Empty;
            Geometry = geometry ?? string.Empty;
            PassesFullyThrough = passesFullyThrough ?? string.Empty;
            WithinOpening = withinOpening ?? string.Empty;
            ClearanceToEdge = clearanceToEdge ?? string.Empty;
            Counted = counted ?? string.Empty;
            Note = note ?? string.Empty;
        }

        public string OpeningMark { get; }

        /// <summary>The element tested, by its id in the model named beside it.</summary>
        public string ElementId { get; }

        /// <summary>The label of the model the id is resolved in.</summary>
        public string SourceModel { get; }

        public string MepCategory { get; }

        /// <summary>The service in words: type, material and size.</summary>
        public string Service { get; }

        /// <summary>The MEP system the element belongs to, as the model names it.</summary>
        public string SystemName { get; }

        /// <summary>How the geometry found the element meets the opening.</summary>
        public string Geometry { get; }

        public string PassesFullyThrough { get; }

        public string WithinOpening { get; }

        public string ClearanceToEdge { get; }

        /// <summary>"Yes" when the element reached the opening's service count, "No" when it was ruled out.</summary>
        public string Counted { get; }

        /// <summary>Why a figure is missing, or empty.</summary>
        public string Note { get; }

        /// <summary>The columns as the exports use them.</summary>
        public IReadOnlyList<string> Cells() => new[]
        {
            OpeningMark,
            ElementId,
            SourceModel,
            MepCategory,
            Service,
            SystemName,
            Geometry,
            PassesFullyThrough,
            WithinOpening,
            ClearanceToEdge,
            Counted,
            Note,
        };

        /// <summary>The columns, in order, with a stable heading per column.</summary>
        public static IReadOnlyList<string> Headings { get; } = new[]
        {
            "BWIC ID",
            "MEP element id",
            "MEP source model",
            "MEP category",
            "Service",
            "MEP system",
            "Geometry",
            "Passes fully through",
            "Within opening",
            "Clearance to opening edge",
            "Counted",
            "Note",
        };
    }
}
