using System;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// One recorded assessment as the history lists it: where its file is and what its first lines
    /// say. The full record is read on demand through <see cref="IRecordedAssessmentReader"/>.
    /// </summary>
    /// <remarks>
    /// A file whose summary cannot be read is still listed, with <see cref="IsReadable"/> false and
    /// its file name standing in for its id, so a damaged record is seen rather than silently lost.
    /// </remarks>
    public sealed class StoredAssessment
    {
        public StoredAssessment(
            string filePath,
            string assessmentId,
            DateTimeOffset? recordedUtc,
            string user,
            string projectTitle,
            int? openingCount,
            bool besideModel,
            bool isReadable)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("A stored assessment needs its file.", nameof(filePath));
            }

            FilePath = filePath;
            AssessmentId = assessmentId ?? string.Empty;
            RecordedUtc = recordedUtc;
            User = user ?? string.Empty;
            ProjectTitle = projectTitle ?? string.Empty;
            OpeningCount = openingCount;
            BesideModel = besideModel;
            IsReadable = isReadable;
        }

        /// <summary>The record's file.</summary>
        public string FilePath { get; }

        /// <summary>The id the record was made under, or its file name when that could not be read.</summary>
        public string AssessmentId { get; }

        /// <summary>When the record was made, UTC; null when it could not be read.</summary>
        public DateTimeOffset? RecordedUtc { get; }

        /// <summary>Who made the record; empty when not recorded.</summary>
        public string User { get; }

        /// <summary>The model's title when the record was made; empty when not recorded.</summary>
        public string ProjectTitle { get; }

        /// <summary>How many openings the record holds; null when it could not be read.</summary>
        public int? OpeningCount { get; }

        /// <summary>True when the record sits beside the model rather than in the user's own folder.</summary>
        public bool BesideModel { get; }

        /// <summary>False when the file's summary could not be read.</summary>
        public bool IsReadable { get; }
    }
}
