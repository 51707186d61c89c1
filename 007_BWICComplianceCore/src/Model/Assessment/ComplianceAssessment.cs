using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// One assessment as it is recorded: who recorded it and when, the model, what made it, what
    /// the project accepted, and every opening with what was concluded. A record is documentary
    /// evidence that the check was run, so it is written once and never changed.
    /// </summary>
    public sealed class ComplianceAssessment {
        /// <param name="assessmentId">The record's id.</param>
        /// <param name="recordedUtc">When it was recorded.</param>
        /// <param name="user">Who recorded it; null is read as empty.</param>
        /// <param name="projectKey">The model's project key; null is read as empty.</param>
        /// <param name="projectTitle">The model's title; null is read as empty.</param>
        /// <param name="modelPath">Where the model is, or null when it was never saved.</param>
        /// <param name="revitVersion">The Revit version the model was open in, or null.</param>
        /// <param name="versions">What made the assessment, or null when it was not stamped.</param>
        /// <param name="openings">Every opening recorded; null is read as none.</param>
        /// <param name="accepted">What the project accepted, in words, or null.</param>
        /// <param name="parameterWrite">The write of these results into the model, or null when none was made.</param>
        /// <param name="note">What the record says of itself, or null.</param>
        public ComplianceAssessment(
            string assessmentId,
            DateTimeOffset recordedUtc,
            string? user,
            string? projectKey,
            string? projectTitle,
            string? modelPath,
            string? revitVersion,
            VersionStamp? versions,
            IReadOnlyList<RecordedOpening>? openings,
            string? accepted,
            ParameterWriteSummary? parameterWrite,
            string? note) {
            if (string.IsNullOrWhiteSpace(assessmentId)) throw new ArgumentException("A record needs an id.", nameof(assessmentId));

            AssessmentId = assessmentId;
            RecordedUtc = recordedUtc;
            User = user ?? string.Empty;
            ProjectKey = projectKey ?? string.Empty;
            ProjectTitle = projectTitle ?? string.Empty;
            ModelPath = modelPath;
            RevitVersion = revitVersion;
            Versions = versions;
            Openings = openings ?? Array.Empty<RecordedOpening>();
            Accepted = accepted;
            ParameterWrite = parameterWrite;
            Note = note;
        }

        /// <summary>The record's id.</summary>
        public string AssessmentId { get; }

        /// <summary>When it was recorded.</summary>
        public DateTimeOffset RecordedUtc { get; }

        /// <summary>Who recorded it.</summary>
        public string User { get; }

        /// <summary>The model's project key.</summary>
        public string ProjectKey { get; }

        /// <summary>The model's title.</summary>
        public string ProjectTitle { get; }

        /// <summary>Where the model is, or null when it was never saved.</summary>
        public string? ModelPath { get; }

        /// <summary>The Revit version the model was open in, or null.</summary>
        public string? RevitVersion { get; }

        /// <summary>What made the assessment, or null when it was not stamped.</summary>
        public VersionStamp? Versions { get; }

        /// <summary>Every opening recorded, in assessment order. Never null.</summary>
        public IReadOnlyList<RecordedOpening> Openings { get; }

        /// <summary>How many openings the record holds.</summary>
        public int OpeningCount => Openings.Count;

        /// <summary>What the project accepted, in words, or null.</summary>
        public string? Accepted { get; }

        /// <summary>The write of these results into the model, or null when none was made.</summary>
        public ParameterWriteSummary? ParameterWrite { get; }

        /// <summary>What the record says of itself, or null.</summary>
        public string? Note { get; }
    }
}
