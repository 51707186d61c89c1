using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What one detection pass found, with everything the report needs to say why: the per-rule
    /// counts, the rejections, the data-quality caveats and the file to change.
    /// </summary>
    public sealed class BwicDetectionResult
    {
        public BwicDetectionResult(
            int candidatesConsidered,
            IReadOnlyList<BwicOpening> openings,
            IReadOnlyList<DetectionRuleSummary> ruleSummaries,
            IReadOnlyDictionary<string, int> rejectionsByReason,
            int manualInclusions,
            int manualExclusions,
            string? exclusionSummary,
            int markedByElementId,
            int withoutUsableDimensions,
            IReadOnlyList<string> duplicateMarks,
            string? settingsLocation,
            TimeSpan elapsed)
        {
            CandidatesConsidered = candidatesConsidered;
            Openings = openings ?? throw new ArgumentNullException(nameof(openings));
            RuleSummaries = ruleSummaries ?? throw new ArgumentNullException(nameof(ruleSummaries));
            RejectionsByReason = rejectionsByReason ?? throw new ArgumentNullException(nameof(rejectionsByReason));
            ManualInclusions = manualInclusions;
            ManualExclusions = manualExclusions;
            ExclusionSummary = exclusionSummary ?? string.Empty;
            MarkedByElementId = markedByElementId;
            WithoutUsableDimensions = withoutUsableDimensions;
            DuplicateMarks = duplicateMarks ?? throw new ArgumentNullException(nameof(duplicateMarks));
            SettingsLocation = settingsLocation ?? string.Empty;
            Elapsed = elapsed;
        }

        /// <summary>How many elements were examined.</summary>
        public int CandidatesConsidered { get; }

        /// <summary>The openings found, in the order their elements were collected.</summary>
        public IReadOnlyList<BwicOpening> Openings { get; }

        public int OpeningCount => Openings.Count;

        /// <summary>Every rule in the order it is tried, switched-off ones included.</summary>
        public IReadOnlyList<DetectionRuleSummary> RuleSummaries { get; }

        /// <summary>How many elements each rejection reason left out, keyed by reason code.</summary>
        public IReadOnlyDictionary<string, int> RejectionsByReason { get; }

        /// <summary>How many elements the settings list as always openings.</summary>
        public int ManualInclusions { get; }

        /// <summary>How many elements the settings list as never openings.</summary>
        public int ManualExclusions { get; }

        /// <summary>The exclusion patterns in words.</summary>
        public string ExclusionSummary { get; }

        /// <summary>Openings whose mark fell back to the Revit element id.</summary>
        public int MarkedByElementId { get; }

        /// <summary>Openings with neither a diameter nor a width and height, which cannot be assessed.</summary>
        public int WithoutUsableDimensions { get; }

        /// <summary>The marks carried by more than one opening, each listed once.</summary>
        public IReadOnlyList<string> DuplicateMarks { get; }

        /// <summary>True when any of the data-quality caveats applies.</summary>
        public bool HasDataQualityWarnings => MarkedByElementId > 0 || WithoutUsableDimensions > 0 || DuplicateMarks.Count > 0;

        /// <summary>The detection settings file to edit to change what is found.</summary>
        public string SettingsLocation { get; }

        public TimeSpan Elapsed { get; }
    }
}
