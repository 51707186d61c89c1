using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// One opening as an assessment record holds it: what was concluded, against what, and where
    /// the opening is. Text only, so a record reads the same whatever this build has become.
    /// </summary>
    public sealed class RecordedOpening {
        /// <param name="openingId">The opening's element unique id; null is read as empty.</param>
        /// <param name="status">The status as recorded; null is read as empty.</param>
        /// <param name="statusText">The status in the words the user saw; null is read as empty.</param>
        /// <param name="reason">Why; null is read as empty.</param>
        /// <param name="reasonCode">Why, as a code, or null.</param>
        /// <param name="matchedSystemReference">The system that covered it, or null.</param>
        /// <param name="modelConfiguration">The opening's configuration in words, or null.</param>
        /// <param name="elementId">The element id, or null.</param>
        /// <param name="checks">The checks that decided it; null is read as none.</param>
        /// <param name="evidence">The evidence the covering system cites; null is read as none.</param>
        /// <param name="manufacturer">The manufacturer of the matched or nearest system, or null.</param>
        /// <param name="level">The level, or null.</param>
        /// <param name="host">The host construction in words, or null.</param>
        /// <param name="fireRating">The host's fire rating, or null.</param>
        /// <param name="services">The services through the opening in words, or null.</param>
        /// <param name="uniqueId">The element's unique id in its model, or null.</param>
        /// <param name="sourceDocument">The model the opening is in, or null.</param>
        public RecordedOpening(
            string? openingId,
            string? status,
            string? statusText,
            string? reason,
            string? reasonCode,
            string? matchedSystemReference,
            string? modelConfiguration,
            string? elementId,
            IReadOnlyList<RecordedCheck>? checks,
            IReadOnlyList<string>? evidence,
            string? manufacturer,
            string? level,
            string? host,
            string? fireRating,
            string? services,
            string? uniqueId,
            string? sourceDocument) {
            OpeningId = openingId ?? string.Empty;
            Status = status ?? string.Empty;
            StatusText = statusText ?? string.Empty;
            Reason = reason ?? string.Empty;
            ReasonCode = reasonCode;
            MatchedSystemReference = matchedSystemReference;
            ModelConfiguration = modelConfiguration;
            ElementId = elementId;
            Checks = checks ?? Array.Empty<RecordedCheck>();
            Evidence = evidence ?? Array.Empty<string>();
            Manufacturer = manufacturer;
            Level = level;
            Host = host;
            FireRating = fireRating;
            Services = services;
            UniqueId = uniqueId;
            SourceDocument = sourceDocument;
        }

        /// <summary>The opening's element unique id.</summary>
        public string OpeningId { get; }

        /// <summary>The status as recorded.</summary>
        public string Status { get; }

        /// <summary>The status in the words the user saw.</summary>
        public string StatusText { get; }

        /// <summary>Why the opening reached its status.</summary>
        public string Reason { get; }

        /// <summary>Why, as a code, or null.</summary>
        public string? ReasonCode { get; }

        /// <summary>The system that covered the opening, or null.</summary>
        public string? MatchedSystemReference { get; }

        /// <summary>The opening's configuration in words, or null.</summary>
        public string? ModelConfiguration { get; }

        /// <summary>The element id, or null.</summary>
        public string? ElementId { get; }

        /// <summary>The checks that decided the status. Never null.</summary>
        public IReadOnlyList<RecordedCheck> Checks { get; }

        /// <summary>The evidence the covering system cites. Never null.</summary>
        public IReadOnlyList<string> Evidence { get; }

        /// <summary>The manufacturer of the matched or nearest system, or null.</summary>
        public string? Manufacturer { get; }

        /// <summary>The level, or null.</summary>
        public string? Level { get; }

        /// <summary>The host construction in words, or null.</summary>
        public string? Host { get; }

        /// <summary>The host's fire rating, or null.</summary>
        public string? FireRating { get; }

        /// <summary>The services through the opening in words, or null.</summary>
        public string? Services { get; }

        /// <summary>The element's unique id in its model, or null.</summary>
        public string? UniqueId { get; }

        /// <summary>The model the opening is in, or null.</summary>
        public string? SourceDocument { get; }
    }
}
