using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// An assessment record as it was read back from disk. Values the record did not hold are
    /// null, so a reader can tell "not recorded" from "recorded empty"; nothing is made up in
    /// their place.
    /// </summary>
    public sealed class RecordedAssessment {
        /// <param name="assessmentId">The record's id; null is read as empty.</param>
        /// <param name="recordedUtc">When the assessment was recorded.</param>
        /// <param name="user">Who recorded it; null is read as empty.</param>
        /// <param name="projectTitle">The model's title; null is read as empty.</param>
        /// <param name="openings">The openings recorded; null is read as none.</param>
        /// <param name="filePath">The file the record was read from.</param>
        /// <param name="ruleset">The ruleset as "id@version", or null.</param>
        /// <param name="rulesetHash">The ruleset's hash, or null.</param>
        /// <param name="libraryHash">The library's hash, or null.</param>
        /// <param name="librarySystems">How many systems the library held, as text, or null.</param>
        /// <param name="plugin">The add-in's version, or null.</param>
        /// <param name="note">What the record says of itself, or null.</param>
        /// <param name="accepted">What the project accepted, in words, or null.</param>
        public RecordedAssessment(
            string? assessmentId,
            DateTimeOffset recordedUtc,
            string? user,
            string? projectTitle,
            IReadOnlyList<RecordedOpening>? openings,
            string? filePath,
            string? ruleset,
            string? rulesetHash,
            string? libraryHash,
            string? librarySystems,
            string? plugin,
            string? note,
            string? accepted) {
            AssessmentId = assessmentId ?? string.Empty;
            RecordedUtc = recordedUtc;
            User = user ?? string.Empty;
            ProjectTitle = projectTitle ?? string.Empty;
            Openings = openings ?? Array.Empty<RecordedOpening>();
            FilePath = filePath;
            Ruleset = ruleset;
            RulesetHash = rulesetHash;
            LibraryHash = libraryHash;
            LibrarySystems = librarySystems;
            Plugin = plugin;
            Note = note;
            Accepted = accepted;
        }

        /// <summary>The record's id.</summary>
        public string AssessmentId { get; }

        /// <summary>When the assessment was recorded; MinValue when the record's time would not read.</summary>
        public DateTimeOffset RecordedUtc { get; }

        /// <summary>Who recorded it.</summary>
        public string User { get; }

        /// <summary>The model's title.</summary>
        public string ProjectTitle { get; }

        /// <summary>The openings recorded, in record order. Never null.</summary>
        public IReadOnlyList<RecordedOpening> Openings { get; }

        /// <summary>The file the record was read from.</summary>
        public string? FilePath { get; }

        /// <summary>The ruleset as "id@version", or null when not recorded.</summary>
        public string? Ruleset { get; }

        /// <summary>The ruleset's hash, or null when not recorded.</summary>
        public string? RulesetHash { get; }

        /// <summary>The library's hash, or null when not recorded.</summary>
        public string? LibraryHash { get; }

        /// <summary>How many systems the library held, as text, or null when not recorded.</summary>
        public string? LibrarySystems { get; }

        /// <summary>The add-in's version, or null when not recorded.</summary>
        public string? Plugin { get; }

        /// <summary>What the record says of itself, or null when not recorded.</summary>
        public string? Note { get; }

        /// <summary>What the project accepted, in words, or null when not recorded.</summary>
        public string? Accepted { get; }
    }
}
