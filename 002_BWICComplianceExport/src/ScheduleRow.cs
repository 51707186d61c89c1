using System.Collections.Generic;

namespace BWICCompliance.Export
{
    /// <summary>
    /// One row of the BWIC Compliance Schedule: one penetrating service in one opening, against
    /// the status the run gave the opening. An opening with no service still gets one row.
    ///
    /// It is flat and rendered unchanged by the export, with the same columns in every place it
    /// appears.
    /// </summary>
    public sealed class ScheduleRow
    {
        /// <summary>
        /// Every null becomes an empty string, so Cells never yields a null and the writer needs no
        /// special case.
        /// </summary>
        public ScheduleRow(
            string openingMark,
            string openingId,
            string level,
            string host,
            string hostFireRating,
            string opening,
            string mepCategory,
            string service,
            string elementIds,
            string sourceModel,
            string status,
            string reason,
            string reasonCode,
            string testedSystem,
            string manufacturer,
            string products,
            string alsoCoveredBy,
            string nearestSystem,
            string routeToCompliance,
            string responsibility,
            string dataQuality)
        {
            OpeningMark = openingMark ?? string.Empty;
            OpeningId = openingId ?? string.Empty;
            Level = level ?? string.Empty;
            Host = host ?? string.Empty;
            HostFireRating = hostFireRating ?? string.Empty;
            Opening = opening ?? string.Empty;
            MepCategory = mepCategory ?? string.Empty;
            Service = service ?? string.Empty;
            ElementIds = elementIds ?? string.Empty;
            SourceModel = sourceModel ?? string.Empty;
            Status = status ?? string.Empty;
            Reason = reason ?? string.Empty;
            ReasonCode = reasonCode ?? string.Empty;
            TestedSystem = testedSystem ?? string.Empty;
            Manufacturer = manufacturer ?? string.Empty;
            Products = products ?? string.Empty;
            AlsoCoveredBy = alsoCoveredBy ?? string.Empty;
            NearestSystem = nearestSystem ?? string.Empty;
            RouteToCompliance = routeToCompliance ?? string.Empty;
            Responsibility = responsibility ?? string.Empty;
            DataQuality = dataQuality ?? string.Empty;
        }

        /// <summary>The BWIC ID the opening is listed under; it ties an opening's rows together.</summary>
        public string OpeningMark { get; }

        /// <summary>The opening's element unique id – what the schedule counts openings by.</summary>
        public string OpeningId { get; }

        public string Level { get; }

        /// <summary>The construction the opening was assessed against.</summary>
        public string Host { get; }

        public string HostFireRating { get; }

        /// <summary>The opening's shape and size.</summary>
        public string Opening { get; }

        /// <summary>The category of the service on this row.</summary>
        public string MepCategory { get; }

        /// <summary>The service in words: type, material and size.</summary>
        public string Service { get; }

        /// <summary>The element ids of the service, comma-separated, in the model named beside them.</summary>
        public string ElementIds { get; }

        /// <summary>The label of the model the ids are resolved in.</summary>
        public string SourceModel { get; }

        public string Status { get; }

        public string Reason { get; }

        /// <summary>The machine-readable reason.</summary>
        public string ReasonCode { get; }

        /// <summary>The system proven to cover the opening, or empty when none was.</summary>
        public string TestedSystem { get; }

        /// <summary>The covering system's manufacturer, or empty.</summary>
        public string Manufacturer { get; }

        /// <summary>The covering system's products, or empty.</summary>
        public string Products { get; }

        /// <summary>Other systems that also cover the opening.</summary>
        public string AlsoCoveredBy { get; }

        /// <summary>The closest system considered when none covers the opening, or empty.</summary>
        public string NearestSystem { get; }

        /// <summary>What can be done to bring the opening within a tested system's scope.</summary>
        public string RouteToCompliance { get; }

        /// <summary>The package that answers for the opening.</summary>
        public string Responsibility { get; }

        /// <summary>Why the figures behind this row may not be relied on as they stand; empty when nothing is in question.</summary>
        public string DataQuality { get; }

        /// <summary>The columns as the exports use them.</summary>
        public IReadOnlyList<string> Cells() => new[]
        {
            OpeningMark,
            OpeningId,
            Level,
            Host,
            HostFireRating,
            Opening,
            MepCategory,
            Service,
            ElementIds,
            SourceModel,
            Status,
            Reason,
            ReasonCode,
            TestedSystem,
            Manufacturer,
            Products,
            AlsoCoveredBy,
            NearestSystem,
            RouteToCompliance,
            Responsibility,
            DataQuality,
        };

        /// <summary>The columns, in order, with a stable heading per column.</summary>
        public static IReadOnlyList<string> Headings { get; } = new[]
        {
            "BWIC ID",
            "Opening unique id",
            "Level",
            "Host",
            "Host fire rating",
            "Opening",
            "MEP category",
            "Service",
            "MEP element ids",
            "MEP source model",
            "Status",
            "Reason",
            "Reason code",
            "Tested system",
            "Manufacturer",
            "Products",
            "Also covered by",
            "Nearest system considered",
            "Route to compliance",
            "Responsibility",
            "Data quality",
        };
    }
}
